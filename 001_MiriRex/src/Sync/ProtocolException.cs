using System;


namespace LorleRen.MiriRex.Sync
{
    /// <summary>
    /// Hibkat vlt fellp rendszer tpushibk.
    /// </summary>
    internal class ProtocolException : Exception
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="message">Hibazenet.</param>
        public ProtocolException(string message)
            : base(message)
        {
        }
    }
}
