/*
 * Drives license activation against a remote server. Activate decides from the license's dates and
 * counters whether a round is due, asks the user through ConfirmForm, and then Synchronize opens
 * an SSL stream and exchanges requests. Each request writes a one-byte code from Requests followed
 * by serialized fields, then reads a one-byte answer; 0xFF means an Error record follows. The open
 * stream and the license live in static fields shared by all these methods, so calls must not
 * overlap. Results go into Validation.License and are persisted through
 * Validation.StoreAndUpdateLicense.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using LorleRen.MiriRex.Sync;
using LorleRen.MiriRex.Core.License.Types;
using LorleRen.MiriRex.Core.License.UI;
using LorleRen.MiriRex.Core.Config;
using System.Windows.Forms;
using String = LorleRen.MiriRex.Core.License.Types.String;
using Boolean = LorleRen.MiriRex.Core.License.Types.Boolean;

namespace LorleRen.MiriRex.Core.License {
  class Activation {
    #region Private Fields
    /// <summary>
    /// Each value is sent as a single request byte, so it must match what the server expects.
    /// </summary>
    enum Requests {
      START_ACTIVATION = 1,
      FINISH = 2,
      ACTIVATION = 3,
      VALIDATION = 4,
      UPGRADE_LICENSE = 5,
      UPGRADE_PARAMETERS = 6,
    }

    /// <summary>
    /// Filled by ReceiveError from the stream in the order code, date, message.
    /// </summary>
    class Error {
      public DateTime Date;
      public int Code;
      public string Message;
    }
    
    private static License usedLicense;
    private static Stream networkStream;

    /// <summary>
    /// When false, Activate returns at once without touching the license.
    /// </summary>
    private static bool enabled = true;
    private static bool required = true;
    #endregion

    #region Public Properties
    public static bool Enabled {
      get { return enabled; }
      set { enabled = value; }
    }
    public static bool Required {
      get { return required; }
      set { required = value; }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// True when now is past ActivationDate plus Interval plus tolerance, all counted in days.
    /// Example: activated 10 days ago with Interval 7, a tolerance of 0 gives true and a tolerance
    /// of 4 gives false.
    /// </summary>
    private static bool CheckDates(int tolerance) {
      if (Activation.usedLicense == null)
        throw new Exception("There is no license to activate");
      if (DateTime.Now > Activation.usedLicense.ActivationDate.AddDays(usedLicense.Interval + tolerance)) return true;
      return false;
    }
    #endregion

    #region Public Methods
    public static void Activate() {
      if (!enabled) return;

      usedLicense = Validation.License;
      if (usedLicense == null)
        throw new Exception("There is no license to activate");

      // Before expiry, activation is skipped unless the interval has passed, Count is nonzero and
      // LastActivationCount is still below Count. At exactly Expiration neither this branch nor
      // the next applies, and the dialog is shown.
      if (DateTime.Now < usedLicense.Expiration) {
        if (!CheckDates(0) || usedLicense.Count == 0 || usedLicense.Count <= usedLicense.LastActivationCount)
          return;
      }

      // An expired license blocks both products and resets the activation counter before the user
      // is asked.
      if (DateTime.Now > usedLicense.Expiration) {
        Validation.IsMobiSyncBlocked = true;
        Validation.IsMiriRexBlocked = true;
        usedLicense.LastActivationCount = 0;

      }

      ConfirmForm confirmForm = new ConfirmForm();

      // Declining still persists the license. MiriRex is blocked only once half the tolerance
      // beyond the interval has passed.
      if (confirmForm.ShowDialog() != DialogResult.OK) {

        /*Attempt to check if Tolerance has expired is CheckDates(Tolerance / 2)*/
        if (CheckDates(usedLicense.Tolerance / 2))
          Validation.IsMiriRexBlocked = true;
        Validation.StoreAndUpdateLicense();
        return;
      }

      // Blocking is applied again after a successful round if the license is still expired.
      if (Synchronize() && DateTime.Now > usedLicense.Expiration) {
        Validation.IsMobiSyncBlocked = true;
        Validation.IsMiriRexBlocked = true;
        usedLicense.LastActivationCount = 0;
      }
      Validation.StoreAndUpdateLicense();
    }

    /// <summary>
    /// Returns true only after a validation or activation round that ended with FinishRequest. A
    /// duplicate-activation reply to the start triggers a license upgrade and a reconnect. The same
    /// reply to the activation or validation request retries the loop. Any exception is logged,
    /// closes the stream and yields false.
    /// </summary>
    private static bool Synchronize() {
      bool result = false;
      Error error;

      //iterate all active servers 
      foreach (KeyValuePair<string, string> server in Activation.usedLicense.ServerAdresses) {
        error = null;
        try {
          // Each pass reconnects. If connecting fails the loop ends and result stays false.
          while (true) {
            if (!Connect(server.Key, server.Value))
              break;
            // Any answer other than 255 counts as acceptance. On 255, ReceiveError at the bottom
            // reads the error, and the next pass examines it.
            if (StartActivation() != 255) {
              if (error != null) {
                if (error.Code == 769) {//[_eDuplicate_eActivation_]
                  error = UpgradeLicenseRequest();
                  continue;
                }
                MessageBox.Show("Activation error");
                return false;
              }

              // A license that already has an activation key is validated; otherwise a new key is
              // requested.
              if (!string.IsNullOrEmpty(Validation.License.ActivationKey))
                error = ValidationRequest();
              else
                error = ActivationRequest();

              // Only a round without error counts: the activation counter goes up and
              // ActivationDate is set to now, which restarts the interval that CheckDates
              // measures.
              if (error == null) {
                Validation.License.LastActivationCount++;
                Validation.License.ActivationDate = DateTime.Now;
              }
              else if (error.Code == 769) {//[_eDuplicate_eActivation_]
                continue;
              }
              FinishRequest();
              result = true;
              break;
            }
            error = ReceiveError();
          }
        }
        catch (Exception e) {
          ((Logger)(Program.globalState.Logger)).AddException(e);
          DisConnect();
          return false;
        }
        DisConnect();
        break;
      }
      return result;
    }

    /// <summary>
    /// Sends the fixed header bytes, the start code and the certificate as a null-terminated
    /// string, and returns the server's one-byte answer.
    /// </summary>
    private static byte StartActivation() {
      networkStream.Write(new byte[] { 0x41, 0x43, 0x54, 0x00, 0x00, 0x01 }, 0, 6);
      networkStream.WriteByte((byte)Requests.START_ACTIVATION);
      NullTerminatedString.Serialize(networkStream, Validation.License.Certificate);
      return (byte)networkStream.ReadByte();
    }

    private static Error ActivationRequest() {
      Error result = null;
      networkStream.WriteByte((byte)Requests.ACTIVATION);
      String.Serialize(networkStream, Validation.License.LicenseContentVersion);
      SendPreInfos();
      byte answer = (byte)networkStream.ReadByte();
      if (answer == 0xFF) {
        result = ReceiveError();
      }
      else if (answer == (byte)Requests.ACTIVATION) {
        // On success the server sends the new key followed by a certificate, which are read in
        // that order.
        Validation.License.ActivationKey = String.DeSerialize(networkStream);
        MessageBox.Show("Your new activation key is: " + Validation.License.ActivationKey, "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        Validation.License.Certificate = NullTerminatedString.DeSerialize(networkStream);
      }
      return result;
    }

    private static Error ValidationRequest() {
      Error result = null;
      networkStream.WriteByte((byte)Requests.VALIDATION);
      String.Serialize(networkStream, Validation.License.LicenseContentVersion);
      SendPreInfos();
      String.Serialize(networkStream, Validation.License.ActivationKey);
      byte answer = (byte)networkStream.ReadByte();
      if (answer == 0xFF) {
        result = ReceiveError();
      }
      // The certificate is replaced only when the server answers with the validation code and a
      // true flag.
      if (answer == (byte)Requests.VALIDATION)
        if (Boolean.DeSerialize(networkStream))
          Validation.License.Certificate = NullTerminatedString.DeSerialize(networkStream);
      
      return result;
    }

    private static Error UpgradeParametersRequest() {
      Error result = null;
      networkStream.WriteByte((byte)Requests.UPGRADE_PARAMETERS);
      SendPostInfos();
      byte answer = (byte)networkStream.ReadByte();
      if (answer == 0xFF) {
        result = ReceiveError();
      }
      return result;
    }

    private static Error UpgradeLicenseRequest() {
      Error result = null;
      networkStream.WriteByte((byte)Requests.UPGRADE_LICENSE);
      String.Serialize(networkStream, Validation.License.LicenseContentVersion);
      byte answer = (byte)networkStream.ReadByte();
      if (answer == 0xFF) {
        result = ReceiveError();
      }
      else {//result == null
        // The reply carries the content version, then an XML fragment, which MergeData applies to
        // the license.
        Validation.License.LicenseContentVersion = String.DeSerialize(networkStream);
        Validation.License.xmlSnipet = NullTerminatedString.DeSerialize(networkStream);
        Validation.License.MergeData();
        Validation.License.LastModificationDate = DateTime.Now;
      }
      return result;
    }

    private static void FinishRequest() {
      networkStream.WriteByte((byte)Requests.FINISH);
      byte answer = (byte)networkStream.ReadByte();
      if (answer == 0xFF) {
        // An error reply is read off the stream and then discarded.
        Error error = ReceiveError();
      }
    }

    /// <summary>
    /// Each of these info blocks sends only a raw integer zero.
    /// </summary>
    private static void SendPreInfos() {
      RawInteger.Serialize(networkStream, 0);
    }

    private static void SendUserInfos() {
      RawInteger.Serialize(networkStream, 0);
    }

    private static void SendPostInfos() {
      RawInteger.Serialize(networkStream, 0);
    }

    private static Error ReceiveError() {
      Error result = new Error();
      result.Code = Integer.DeSerialize(networkStream);
      result.Date = Date.DeSerialize(networkStream);
      result.Message = String.DeSerialize(networkStream);
      return result;
    }

    private static bool Connect(string server, string port) {
        try {
          // An empty port defaults to 80. A port that is not a number, or a failed connection,
          // returns false.
          networkStream = new LorleRen.MiriRex.Sync.SSLStream(server, string.IsNullOrEmpty(port) ? 80 : Convert.ToInt32(port));
        }
        catch (Exception) {
          return false;
        }
        return true;
    }
    /// <summary>
    /// Does nothing when no stream is open, and clears the field so the next Connect starts from
    /// scratch.
    /// </summary>
    private static void DisConnect() {
      if (networkStream != null) {
        networkStream.Close();
        networkStream = null;
      }
    }
    #endregion
  }
}
