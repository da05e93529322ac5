namespace UpdateThread
{
    partial class UpdateForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_buttonOK = new System.Windows.Forms.Button();
            this.m_info = new System.Windows.Forms.TextBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Location = new System.Drawing.Point(580, 115);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(79, 26);
            this.m_buttonOK.TabIndex = 1;
            this.m_buttonOK.Text = "确定";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Visible = false;
            this.m_buttonOK.Click += new System.EventHandler(this.m_buttonOK_Click);
            // 
            // m_info
            // 
            this.m_info.AcceptsReturn = true;
            this.m_info.Location = new System.Drawing.Point(35, 11);
            this.m_info.Multiline = true;
            this.m_info.Name = "m_info";
            this.m_info.ReadOnly = true;
            this.m_info.Size = new System.Drawing.Size(643, 57);
            this.m_info.TabIndex = 2;
            this.m_info.Text = "开始更新...";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(50, 89);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(428, 23);
            this.progressBar.TabIndex = 3;
            // 
            // UpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(717, 153);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.m_info);
            this.Controls.Add(this.m_buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Update";
            this.Shown += new System.EventHandler(this.UpdateForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public System.Windows.Forms.Button m_buttonOK;
        public System.Windows.Forms.TextBox m_info;
        public System.Windows.Forms.ProgressBar progressBar;
    }
}
