/*
 * Chooses at startup which license the application uses, drawing on a license-client.key file in
 * the core configuration directory and the license column of the first SyncClients row. When both
 * sources load, the one with the later LastModificationDate wins. When the database holds a
 * license and the file does not load, the database license is used. If no license can be chosen, a
 * message is shown, the sync module is left unblocked, MiriRex is blocked and Activation.Required
 * is cleared. Once a license is chosen, Activation.Activate runs, and its failure only produces a
 * message. The results live in static fields that the public properties expose.
 */
using System;


using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlServerCe;

namespace LorleRen.MiriRex.Core.License
{
    class Validation
    {
        private static License storedLicenseSync = null;

        private static License storedLicenseFile = null;

        private static License usedLicense = null;

        public static License License
        {
            get { return usedLicense; }
        }

        private static bool isMobiSyncBlocked = false;
        public static bool IsMobiSyncBlocked
        {
            get { return isMobiSyncBlocked; }
            set { isMobiSyncBlocked = value; }
        }
        /// <summary>
        /// Starts as blocked; Validate sets it only back to true, so it becomes false only through
        /// the setter.
        /// </summary>
        private static bool isMiriRexBlocked = true;
        public static bool IsMiriRexBlocked
        {
            get { return isMiriRexBlocked; }
            set { isMiriRexBlocked = value; }
        }

        /// <summary>
        /// Similar to synrun, I. licenc azonositás, -lásd ezt
        /// </summary>
        public static void Validate()
        {
            if (IsStoredLicense)
            {
                // Each flag stays true unless loading its source throws.
                bool fileLicenseInvalid = true;
                bool syncLicenseInvalid = true;
                try
                {
                    LoadStoredLicense();
                    usedLicense = storedLicenseFile;
                }
                catch (Exception)
                {
                    MessageBox.Show("The stored license (license-client.key) is in wrong format");
                    usedLicense = null;
                    fileLicenseInvalid = false;
                }
                // When the database also holds a license, both sources are tried, and the branch
                // below overrides the file-only choice made above.
                if (IsLicenseInSyncClients)
                {
                    try
                    {
                        LoadLicenseFromSyncClients();
                        usedLicense = storedLicenseSync;
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("The stored license (in the database)is in wrong format");
                        usedLicense = null;
                        syncLicenseInvalid = false;
                    }
                    if (syncLicenseInvalid && fileLicenseInvalid)
                    {
                        // IsStoredNewer uses a strict greater-than, so the file wins only when its
                        // date is later; with equal dates the database license is used.
                        usedLicense = IsStoredNewer ? storedLicenseFile : storedLicenseSync;
                    }
                    else if (syncLicenseInvalid)
                    {
                        usedLicense = storedLicenseSync;
                    }
                    else if (fileLicenseInvalid)
                    {
                        usedLicense = storedLicenseFile;
                    }
                    else
                    {
                        usedLicense = null;
                    }
                }

                // Reached when neither source produced a license, including the case where the
                // file failed and the database has no license.
                if (usedLicense == null)
                {
                    MessageBox.Show(GS.Translator.Translate("Core.License.LicenseNotFound", "There is no available license. Only the synchron module is enabled.", null));
                    usedLicense = null;
                    isMobiSyncBlocked = false;
                    isMiriRexBlocked = true;
                    Activation.Required = false;
                    return;
                }
                #region // II. licenc aktiválása - ugyanaz mint a szinkron
                try
                {
                    // Activation runs only after a license has been chosen; an exception is caught
                    // and the result of the last activation is used.
                    Activation.Activate();
                }
                catch (Exception)
                {
                    MessageBox.Show(GS.Translator.Translate("Core.License.ActivationError", "There was an error during the activation. The result of the last activation will be used.", null));
                }
                #endregion
            }

            else if (IsLicenseInSyncClients)
            {
                bool syncLicenseInvalid = true;
                try
                {
                    // Database-only path: if loading throws, activation is skipped and the
                    // restricted mode is set.
                    LoadLicenseFromSyncClients();
                    usedLicense = storedLicenseSync;
                }
                catch (Exception)
                {
                    MessageBox.Show(GS.Translator.Translate("Core.License.LicenseNotFound", "There is no available license. Only the synchron module is enabled.", null));
                    syncLicenseInvalid = false;
                    isMobiSyncBlocked = false;
                    isMiriRexBlocked = true;
                    Activation.Required = false;
                }
                if (syncLicenseInvalid)
                {
                    try
                    {
                        Activation.Activate();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(GS.Translator.Translate("Core.License.ActivationError", "There was an error during the activation. The result of the last activation will be used.", null));
                    }
                }
            }

            else
            {
                MessageBox.Show(GS.Translator.Translate("Core.License.LicenseNotFound", "There is no available license. Only the synchron module is enabled.", null));
                isMobiSyncBlocked = false;
                isMiriRexBlocked = true;
                Activation.Required = false;
            }
        }

        private static bool IsStoredLicense
        {
            get
            {
                // The file name is appended without a separator, so ConfigCoreDir must already end
                // with one.
                return File.Exists(LoginSettings.ConfigCoreDir + "license-client.key");
            }
        }

        private static bool IsLicenseInSyncClients
        {
            get
            {
                if (GS.DatabaseConnection == null)
                {
                    return false;
                }

                bool result = false;
                IDataReader reader = null;
                try  // System.Data megh?v?si hiba kezel?se.
                {
                    // Only the first row is examined; a null, DBNull or empty license value gives
                    // false, and any exception is logged and also gives false.
                    reader = GS.DatabaseConnection.ExecuteReader("SELECT * FROM SyncClients");
                    if (reader.Read())
                    {
                        if (reader["license"] == DBNull.Value || reader["license"] == null)
                        {
                            result = false;
                        }
                        else
                        {
                            result = !string.IsNullOrEmpty(reader["license"].ToString());
                        }
                    }
                }
                catch (Exception exception)
                {
                    Program.Log.AddException(exception);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                return result;
            }
        }

        private static void LoadStoredLicense()
        {
            storedLicenseFile = License.CreateLicenseFromFile(LoginSettings.ConfigCoreDir + "license-client.key");
        }

        private static void LoadLicenseFromSyncClients()
        {
            storedLicenseSync = License.CreateLicenseFromDatabase();
        }

        /// <summary>
        /// Requires Validate to have chosen a license, since usedLicense is null otherwise.
        /// </summary>
        public static void StoreAndUpdateLicense()
        {
            usedLicense.SaveLicense();
        }

        /// <summary>
        /// True, if the stored license is newer than the one in the database
        /// If one of the licenses is not stored or not valid, it throws an exception.
        /// </summary>
        private static bool IsStoredNewer
        {
            // Throws unless both licenses are loaded; Validate reads it only on the path where
            // both loads succeeded.
            get
            {
                if (storedLicenseSync == null || storedLicenseFile == null)
                {
                    throw new Exception("There is no stored license or there is no license in the sycnclients table");
                }
                return storedLicenseFile.LastModificationDate > storedLicenseSync.LastModificationDate;
            }
        }

    }
}
