/*
 * Entry point. Main keeps the first argument as the update file name and runs the UpdateDialog.
 * Its public static fields are shared state that the dialog and the tests read or overwrite.
 */
using System;
using System.Windows.Forms;

namespace NyxUpdate
{
    public class UpdateMain
    {
        /// <summary>
        /// Defaults to the folder of the started exe; tests set it to a temp folder.
        /// </summary>
        public static string Nyxpath = Application.StartupPath;
        public static string NyxUpdFile;

        [STAThread]
        public static void Main(string[] args)
        {
                if (args.Length > 0)
                {
                        UpdateMain.NyxUpdFile = args[0];
                }

                Application.Run(new UpdateDialog());
        }
        /// <summary>
        /// Shows msg in a modal error box titled NyxUpdate.
        /// </summary>
        public static void ErrorMsg(string msg)
        {
                MessageBox.Show(msg, "NyxUpdate", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
