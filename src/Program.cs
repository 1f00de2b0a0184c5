using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections;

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

            // These two lists are built here and then never read.
            ArrayList array1 = new ArrayList();
            for (int i=0;i<10;i++)
            {
                Field f = new Field();
                f.Name = i.ToString();
                f.Value = i;
                array1.Add(f);
            }

            ArrayList array2 = new ArrayList();
            foreach(object obj in array1)
            {
                Field f = (Field)obj;
                Field f1 = new Field(f);
                f1.Name = f.Name + "a2";
                array2.Add(f1);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
           
            // Arguments are taken only when at least three are given, in the order script file,
            // session file, log file name; further ones are ignored.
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
