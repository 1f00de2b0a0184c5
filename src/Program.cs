/*
 * Starts the Windows Forms application on the single Form1 instance, first passing it the files
 * named on the command line if they are given.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace simiExecutEnviroment
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
           
            // Needs at least three arguments, in the order script, session, log file. Any further
            // arguments are ignored.
            if (args.Count() > 2)
            {
                string strScriptFile = args[0];
                string strSessionFile = args[1];
                string strLogFileName = args[2];
                Form1.GetInstance().SetArgument(strScriptFile,strSessionFile,strLogFileName);
            }
            Application.Run(Form1.GetInstance());
        }
    }
}
