namespace simiExecutEnviroment
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.buttonLoadIcd = new System.Windows.Forms.Button();
            this.buttonLoadCase = new System.Windows.Forms.Button();
            this.labelInspectIds = new System.Windows.Forms.Label();
            this.textBoxInspectIds = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBoxFieldError = new System.Windows.Forms.CheckBox();
            this.buttonStart = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // buttonLoadIcd
            // 
            this.buttonLoadIcd.Location = new System.Drawing.Point(12, 12);
            this.buttonLoadIcd.Name = "buttonLoadIcd";
            this.buttonLoadIcd.Size = new System.Drawing.Size(100, 25);
            this.buttonLoadIcd.Text = "加载ICD";
            this.buttonLoadIcd.Click += new System.EventHandler(this.buttonLoadIcd_Click);
            // 
            // buttonLoadCase
            // 
            this.buttonLoadCase.Location = new System.Drawing.Point(118, 12);
            this.buttonLoadCase.Name = "buttonLoadCase";
            this.buttonLoadCase.Size = new System.Drawing.Size(100, 25);
            this.buttonLoadCase.Text = "加载用例";
            this.buttonLoadCase.Click += new System.EventHandler(this.buttonLoadCase_Click);
            // 
            // labelInspectIds
            // 
            this.labelInspectIds.Location = new System.Drawing.Point(12, 48);
            this.labelInspectIds.Name = "labelInspectIds";
            this.labelInspectIds.Size = new System.Drawing.Size(100, 20);
            this.labelInspectIds.Text = "监控主题ID:";
            // 
            // textBoxInspectIds
            // 
            this.textBoxInspectIds.Location = new System.Drawing.Point(118, 45);
            this.textBoxInspectIds.Name = "textBoxInspectIds";
            this.textBoxInspectIds.Size = new System.Drawing.Size(200, 21);
            // 
            // checkBox1
            // 
            this.checkBox1.Location = new System.Drawing.Point(330, 45);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(140, 20);
            this.checkBox1.Text = "随机发送监控消息";
            // 
            // checkBoxFieldError
            // 
            this.checkBoxFieldError.Location = new System.Drawing.Point(476, 45);
            this.checkBoxFieldError.Name = "checkBoxFieldError";
            this.checkBoxFieldError.Size = new System.Drawing.Size(140, 20);
            this.checkBoxFieldError.Text = "模拟字段错误";
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(12, 76);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(100, 25);
            this.buttonStart.Text = "启动服务";
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // buttonStop
            // 
            this.buttonStop.Enabled = false;
            this.buttonStop.Location = new System.Drawing.Point(118, 76);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(100, 25);
            this.buttonStop.Text = "停止服务";
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // textBoxLog
            // 
            this.textBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLog.Location = new System.Drawing.Point(12, 110);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxLog.Size = new System.Drawing.Size(610, 320);
            this.textBoxLog.WordWrap = false;
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(634, 442);
            this.Controls.Add(this.buttonLoadIcd);
            this.Controls.Add(this.buttonLoadCase);
            this.Controls.Add(this.labelInspectIds);
            this.Controls.Add(this.textBoxInspectIds);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.checkBoxFieldError);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.textBoxLog);
            this.Name = "Form1";
            this.Text = "仿真执行环境";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonLoadIcd;
        private System.Windows.Forms.Button buttonLoadCase;
        private System.Windows.Forms.Label labelInspectIds;
        private System.Windows.Forms.TextBox textBoxInspectIds;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.CheckBox checkBoxFieldError;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.TextBox textBoxLog;
    }
}
