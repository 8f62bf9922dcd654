/*
 * Defines the event-argument and data-carrier types that carry integration progress, log lines,
 * sign-in details, tenant and security values, and data or info request results between
 * components. It also has two static helpers that wrap Windows DPAPI (ProtectedData) to turn
 * strings into Base64 ciphertext and back. BELMEVIOProtection binds its pipe pair and its registry
 * pair each to a fixed entropy array of its own, so text must be decrypted by the counterpart of
 * the method that encrypted it. VELVOVIK2019Protection takes scope and entropy from the caller and
 * cuts decrypted text at the first null character. Every encrypt and decrypt method catches any
 * exception and returns the caller's default instead.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Web;
using System.Net.Http.Headers;
using BravaLor.Datasource2;


namespace BELMEVIO
{
    //Integration api events

    public class TIntegrationApiEventArgs : EventArgs
    {
        public string IntegrationGuid { get; set; }
        public string Reference { get; set; }
    }

    /// <summary>
    /// Inherits IntegrationGuid and Reference, so a progress handler can tell which integration the
    /// update belongs to. Progress and TotalRecords are nullable, so they can be left unset instead
    /// of reading as zero.
    /// </summary>
    public class TIntegrationApiProgressInfoEventArgs : TIntegrationApiEventArgs
    {
        public TIntegrationApiStatusEnum Status { get; set; }
        public string FailReason { get; set; }
        public int? Progress { get; set; }
        public int? TotalRecords { get; set; }
    }


    //Error basico

    public class TErrorMessage
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }


    //Eventos replication

    public class TGetExtraPassEventArgs : EventArgs
    {
        public byte[] ExtraPass { get; set; }
    }

    public class TSetExtraPassEventArgs : EventArgs
    {
        public string UserSecurityId { get; set; }
        public string Product { get; set; }
    }

    public class TAuthenticatorVALogEventArgs : EventArgs
    {
        public TLogLevelEnum Level { get; set; }
        public string Message { get; set; }
        public bool GaaraLog { get; set; }
    }

    public class TLogEventArgs : EventArgs
    {
        public TLogLevelEnum Level { get; set; }
        public string Message { get; set; }
    }

    public class TGuiLogEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class TProgressInfoEventArgs : EventArgs
    {
        public TDatasourceStatusEnum Status { get; set; }
        public string Info { get; set; }
        public int? Progress { get; set; }
        public int? TotalRecords { get; set; }
    }

    public class TGetDataResultEventArgs : EventArgs
    {
        public string FerbRequestId { get; set; }
        public string FailReason { get; set; }
        public TDatasourceGetDataResult GetDataResult { get; set; }
    }

    public class TMessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class TSigninEventArgs : EventArgs
    {
        public string Product { get; set; }
        public string SigninMethod { get; set; }
        public string UserSecurityId { get; set; }
    }

    public class TGetTenantGuidEventArgs : EventArgs
    {
        public string TenantGuid { get; set; }
    }

    //Eventos proxy

    public class TGetSecurityTokenEventArgs : EventArgs
    {
        public string SecurityToken { get; set; }
    }

    public class TGetInfoResultEventArgs : EventArgs
    {
        public string FerbRequestId { get; set; }
        public object GetInfoResult { get; set; }
        /// <summary>
        /// GetInfoResult is typed as object, so a handler must cast it to the type it expects;
        /// failures are reported through ErrorMessage as a code plus text.
        /// </summary>
        public TErrorMessage ErrorMessage { get; set; }
    }

    public class BELMEVIOProtection
    {
        /// <summary>
        /// Entropy for the pipe pair. DPAPI only unprotects with the exact entropy used to protect,
        /// so changing these bytes makes existing pipe ciphertext fail to decrypt, and
        /// UnencryptPipe then returns its default.
        /// </summary>
        private static byte[] mExtraPassPipe = new Byte[] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
        private static byte[] mExtraPassRegistry = new Byte[] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

        public static string EncryptPipe(string aData, string aDefault, byte[] aExtraPass)
        {
            try
            {
                // UTF-16 bytes via Encoding.Unicode, so the matching decrypt must decode with
                // Encoding.Unicode too. A null aData throws here and ends in aDefault.
                byte[] plainTextBytes = Encoding.Unicode.GetBytes(aData);
                // LocalMachine scope lets any account on the same computer decrypt the result,
                // while ciphertext moved to another machine fails to unprotect.
                byte[] encryptedData = ProtectedData.Protect(plainTextBytes, mExtraPassPipe, DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(encryptedData);
            }
            catch
            {
                return aDefault;
            }
        }

        // Encrypt datos en registro
        public static string EncryptRegistry(string aData, string aDefault)
        {
            try
            {
                byte[] plainTextBytes = Encoding.Unicode.GetBytes(aData);
                byte[] encryptedData = ProtectedData.Protect(plainTextBytes, mExtraPassRegistry, DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(encryptedData);
            }
            catch
            {
                return aDefault;
            }
        }

        // Desencrypt datos en pipe
        public static string UnencryptPipe(string aData, string aDefault)
        {
            try
            {
                // Bad Base64 throws FormatException here, and wrong entropy, wrong scope or
                // altered bytes throw CryptographicException in Unprotect. Each case is caught and
                // yields aDefault, so callers cannot tell a failure from a stored value equal to
                // the default.
                byte[] encryptedData = Convert.FromBase64String(aData);
                byte[] unecryptedData = ProtectedData.Unprotect(encryptedData, mExtraPassPipe, DataProtectionScope.LocalMachine);
                return Encoding.Unicode.GetString(unecryptedData);
            }
            catch
            {
                return aDefault;
            }
        }

        // Desencrypt datos en registro
        public static string UnencryptRegistry(string aData, string aDefault)
        {
            try
            {
                byte[] encryptedData = Convert.FromBase64String(aData);
                byte[] unecryptedData = ProtectedData.Unprotect(encryptedData, mExtraPassRegistry, DataProtectionScope.LocalMachine);
                return Encoding.Unicode.GetString(unecryptedData);
            }
            catch
            {
                return aDefault;
            }
        }
    }


    internal class VELVOVIK2019Protection
    {
        /// <summary>
        /// The BaseExtraPass getter returns this array itself, so a caller writing into it changes
        /// the entropy seen by every later user.
        /// </summary>
        static byte[] mBaseExtraPass = new Byte[] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

        public static byte[] BaseExtraPass
        {
            get { return mBaseExtraPass; }
        }

        /// <summary>
        /// The caller picks scope and entropy; Unencrypt must get the same two values, or it
        /// returns its default. CurrentUser scope ties the ciphertext to the account that made it.
        /// </summary>
        public static string Encrypt(string aData, string aDefault, DataProtectionScope aScope, byte[] aExtraPass)
        {
            try
            {
                byte[] plainTextBytes = Encoding.Unicode.GetBytes(aData);
                byte[] encryptedData = ProtectedData.Protect(plainTextBytes, aExtraPass, aScope);
                return Convert.ToBase64String(encryptedData);
            }
            catch
            {
                return aDefault;
            }
        }

        // Desencrypt datos
        public static string Unencrypt(string aData, string aDefault, DataProtectionScope aScope, byte[] aExtraPass)
        {
            try
            {
                byte[] encryptedData = Convert.FromBase64String(aData);
                byte[] unecryptedData = ProtectedData.Unprotect(encryptedData, aExtraPass, aScope);
                string result = Encoding.Unicode.GetString(unecryptedData);
                // Decrypted text is only taken up to the first null character. For example,
                // "abc\0\0" gives "abc", and text with no null character comes back whole.
                int index = result.IndexOf('\0');
                if (index < 0)
                {
                    return result;
                }
                return result.Substring(0, result.IndexOf('\0')); // El retorne solo es valido hasta el primer caracter \0
            }
            catch
            {
                return aDefault;
            }
        }
    }

    /// <summary>
    /// Describes one datasource entry. PortionSize is nullable, so it can be left unset instead of
    /// being given a number.
    /// </summary>
    public class TDatasourceConfiguration
    {
        public string Reference { get; set; }
        public string Class { get; set; }
        public string RelativeFilePath { get; set; }
        public bool Legacy { get; set; }
        public int? PortionSize { get; set; }
    }
}
