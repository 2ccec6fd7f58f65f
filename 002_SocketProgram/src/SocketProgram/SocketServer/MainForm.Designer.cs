namespace SocketServer
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.richMsg = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // richMsg
            // 
            this.richMsg.Location = new System.Drawing.Point(2, 3);
            this.richMsg.Name = "richMsg";
            this.richMsg.Size = new System.Drawing.Size(627, 456);
            this.richMsg.TabIndex = 0;
            this.richMsg.Text = "";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(631, 459);
            this.Controls.Add(this.richMsg);
            this.Name = "MainForm";
            this.Text = "WEB聊天服务器";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RichTextBox richMsg;
    }
}
