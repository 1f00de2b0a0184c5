/*
 * Runs the single main window. It loads an ICD file and test case files, starts and stops the TCP
 * server with the monitor topic IDs typed into the text box, and writes log text both to the text
 * box and, when a log file name has been set, to that file. When started from the command line,
 * SetArgument does all of this in one call, and the server's own threads log through WriteLog.
 * Closing the window stops the server.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace simiExecutEnviroment
{
    /// <summary>
    /// 主窗口：加载ICD和测试用例，启动、停止TCP服务，显示并记录日志。
    /// </summary>
    partial class Form1 : Form
    {
        /// <summary>
        /// Created on first use by GetInstance. The constructor is private, so every caller gets
        /// this same window.
        /// </summary>
        private static Form1 _instance;
        /// <summary>
        /// Makes the null check and the creation one step, so two threads calling GetInstance at
        /// once still create only one window.
        /// </summary>
        private static Mutex _mtxIns = new Mutex(false);
        private string m_LogFileName = string.Empty;

        public static Form1 GetInstance()
        {
            _mtxIns.WaitOne();
            if (_instance == null)
            {
                _instance = new Form1();
            }
            _mtxIns.ReleaseMutex();
            return _instance;
        }

        private Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 命令行启动：加载ICD(会话文件)和用例(脚本文件)，日志同时写入日志文件，并启动服务。
        /// </summary>
        public void SetArgument(string scriptFile, string sessionFile, string logFileName)
        {
            // Set before StartServer so that its "service started" line also goes into the file.
            m_LogFileName = logFileName;
            IcdParser.Load(sessionFile);
            // The case loader takes a list of file names, so the single script file is wrapped in
            // one.
            ArrayList caseFileNames = new ArrayList();
            caseFileNames.Add(scriptFile);
            caseManager.Load(caseFileNames);
            StartServer();
        }

        /// <summary>
        /// bNewLine为true时结束本行日志。服务线程也会调用，所以只用BeginInvoke，不等待窗口。
        /// </summary>
        public void WriteLog(string strLog, bool bNewLine = false)
        {
            if (bNewLine)
            {
                // Added before the lock so the file and the text box receive exactly the same
                // text.
                strLog += Environment.NewLine;
            }
            // Serialises writers from several threads, so file appends and the order of queued
            // text box appends stay in step.
            lock (textBoxLog)
            {
                if (m_LogFileName.Length > 0)
                {
                    // AppendAllText creates the file if it does not exist.
                    File.AppendAllText(m_LogFileName, strLog);
                }
                // Before the window handle exists, for example when SetArgument runs before the
                // form is shown, BeginInvoke would throw, so the text is appended directly.
                if (textBoxLog.IsHandleCreated)
                {
                    textBoxLog.BeginInvoke(new Action<string>(textBoxLog.AppendText), strLog);
                }
                else
                {
                    textBoxLog.AppendText(strLog);
                }
            }
        }

        public bool GetSimiMsgFieldError()
        {
            return checkBoxFieldError.Checked;
        }

        public string GetTestCaseWorkspacePath()
        {
            string path = ConfigurationManager.AppSettings["TestCaseWorkspacePath"];
            // A missing TestCaseWorkspacePath setting gives an empty string rather than null.
            return path == null ? string.Empty : path;
        }

        private void StartServer()
        {
            ArrayList topicIds = new ArrayList();
            // Splits on both the ASCII comma and the full-width comma, so "1, 2，3" gives 1, 2 and
            // 3. Empty text gives an empty list. A non-numeric entry makes int.Parse throw before
            // the server is touched.
            foreach (string strId in textBoxInspectIds.Text.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries))
            {
                topicIds.Add(int.Parse(strId.Trim()));
            }
            // The IDs must be set before Start.
            TcpServer.GetInstance().InspectTopicIds = topicIds;
            TcpServer.GetInstance().Start();
            // Swapping the buttons' enabled states keeps Start from being pressed twice while the
            // server runs.
            buttonStart.Enabled = false;
            buttonStop.Enabled = true;
            WriteLog("服务已启动,端口:8819", true);
        }

        private void buttonLoadIcd_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "ICD文件(*.xml)|*.xml|所有文件(*.*)|*.*";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                IcdParser.Load(dlg.FileName);
            }
        }

        private void buttonLoadCase_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "用例文件(*.xml)|*.xml|所有文件(*.*)|*.*";
            dlg.Multiselect = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                caseManager.Load(new ArrayList(dlg.FileNames));
            }
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            StartServer();
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            TcpServer.GetInstance().Stop();
            buttonStart.Enabled = true;
            buttonStop.Enabled = false;
            WriteLog("服务已停止", true);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops the server even if the user never pressed Stop.
            TcpServer.GetInstance().Stop();
        }
    }
}
