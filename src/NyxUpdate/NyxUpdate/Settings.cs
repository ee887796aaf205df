/*
 * Saves and loads ConnectionSettings as XML in NyxUpdate.xml, a relative path resolved against the
 * current directory. DeSerialize first writes a default file if none exists, then reads it back.
 * Both methods return false on failure and leave the message in the shared static ErrMsg, which
 * each later failure overwrites.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NyxUpdate
{
    public class Settings
    {
        private static string errMsg = "";
        public static string ErrMsg
        {
            get
            {
                return Settings.errMsg;
            }
            set
            {
                Settings.errMsg = value;
            }
        }
        /// <summary>
        /// conSettings is replaced only when deserialization succeeds; on failure the caller's
        /// object is left unchanged.
        /// </summary>
        public static bool DeSerialize(ref ConnectionSettings conSettings)
        {
            StreamReader sr = null;

            if (!File.Exists("NyxUpdate.xml"))
            {
                    // The result is ignored: if writing fails, OpenText below throws and the catch
                    // returns false with that message.
                    Settings.Serialize(new ConnectionSettings());
            }

            XmlSerializer serializer = new XmlSerializer(typeof(ConnectionSettings));

            try
            {
                    sr = File.OpenText("NyxUpdate.xml");
                    conSettings = (ConnectionSettings)serializer.Deserialize(sr);

                    return true;
            }
            catch (Exception e)
            {
                    errMsg = e.Message.ToString();
                    return false;
            }
            finally
            {
                    if (sr != null) sr.Close();
            }

        }
        public static bool Serialize(ConnectionSettings conSettings)
        {
                StreamWriter sw = null;
                string path = "NyxUpdate.xml";
                XmlSerializer serializer = new XmlSerializer(conSettings.GetType());

                try
                {
                        // CreateText overwrites any existing file.
                        sw = File.CreateText(path);
                        serializer.Serialize(sw, conSettings);
                        sw.Flush();

                        return true;
                }
                catch (Exception e)
                {
                        errMsg = e.Message.ToString();
                        return false;
                }
                finally
                {
                        if (sw != null) sw.Close();
                }
        }
    }
}
