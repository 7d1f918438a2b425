using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

using Cobra.Common;

namespace velneVo
{
	public abstract class PlugInParameters
	{
        /// <summary>
        /// Version des Plug-Ins
        /// </summary>
        /// <remarks>
        /// Die Versionsnummer des cobra-DocumentProvider-PlugIns muss zur cobra-Version passen.
        /// Legen Sie daher die assembly-Infos für Version entsprechend fest (Property AssemblyFileVersion im Assemblyinfo.cs).
        /// Wichtig ist die Major und Minor-Nummer. Build und Revision kennzeichnen das PlugIn 
        /// </remarks>
        /// <returns></returns>
        public static string GetVersion()
        {
            Assembly assembly = Assembly.GetAssembly(typeof(velneVoPlugIn));
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return versionInfo.FileVersion;
        }

        /// <summary>
        /// Anzeigename des Plug-Ins für den Menüpunkt
        /// </summary>
        /// <returns>
        /// Name für Menüeintrag, falls der Text leer bleibt, wird der Menüpunkt nicht angezeigt.
        /// </returns>
        public static string GetCaption()
        {
            return "dalvifen for cobra 2018";
        }

        /// <summary>
        /// Eindeutiger Name des Plug-Ins
        /// </summary>
        /// <returns></returns>
        public static string Name()
        {
            return Assembly.GetAssembly(typeof(velneVoPlugIn)).GetName().Name;
        }

        /// <summary>
        /// Zweistelliege Sprachenkennung
        /// </summary>
        /// <returns>Zweistellige Sprachenkennung (z.B. de)</returns>
        public static string Language()
        {
            return "de";
        }

        /// <summary>
        /// Zweistelliege Länderkennung
        /// </summary>
        /// <returns>Zweistellige Länderkennung (z.B. de)</returns>
        public static string Country()
        {
            return "de";
        }

        public static string MachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Entschlüsseln von übergebenen Daten
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Decrypt( string data)
        {
            String TheResult = "";

            try
            { 
                RijndaelManaged RMCrypto = new RijndaelManaged();
                Int32 IVLength = 16;

                MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
                byte[] Key = md5Hasher.ComputeHash( System.Text.Encoding.UTF8.GetBytes( Name() ) );
                md5Hasher.Clear();

                byte[] cipher = Convert.FromBase64String( data );
                MemoryStream stream = new MemoryStream(cipher);

                byte[] iv = new byte[16];

                stream.Read( iv, 0, IVLength );

                RMCrypto.IV = iv;
                RMCrypto.Key = Key;

                CryptoStream CryptStream = new CryptoStream( stream, RMCrypto.CreateDecryptor(), CryptoStreamMode.Read);

                byte[] msg = new byte[stream.Length - IVLength];

                Int32 FinalCount = CryptStream.Read( msg , 0 , msg.Length );
                TheResult = System.Text.Encoding.UTF8.GetString( msg , 0 , FinalCount );

                CryptStream.Close();

                RMCrypto.Clear();

                return TheResult;
            }
            catch (Exception ex)
            {
                CobraMain.Logger.Error("Das Passwort des Indexservers konnte nicht entschlüsselt werden." , ex);
            }

            return TheResult;
        }

        /// <summary>
        /// Verschlüsseln von übergebenen Daten
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Encrypt(string data)
        {
            String TheResult = "";
            try
            {
                RijndaelManaged RMCrypto = new RijndaelManaged();
                MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
                byte[] Key = md5Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Name()));
                md5Hasher.Clear();

                RMCrypto.Key = Key;
                RMCrypto.GenerateIV();

                byte[] iv = RMCrypto.IV;
                MemoryStream stream = new MemoryStream();

                stream.Write(iv, 0, iv.Length);

                CryptoStream CryptStream = new CryptoStream( stream, RMCrypto.CreateEncryptor() , CryptoStreamMode.Write);

                byte[] msg = System.Text.Encoding.UTF8.GetBytes(data);

                CryptStream.Write(msg, 0, msg.Length);

                CryptStream.FlushFinalBlock();

                byte[] cipher = stream.ToArray();

                TheResult = Convert.ToBase64String(cipher);

                CryptStream.Close();

                RMCrypto.Clear();

                return TheResult;
            }
            catch (Exception ex)
            {
                CobraMain.Logger.Error("Das Passwort des Indexservers konnte nicht verschlüsselt werden.", ex);
            }

            return TheResult;
        }

        protected PlugInParameters()
        {
        }
	}
}
