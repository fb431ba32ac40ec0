namespace CefSharp_course_codec
{
    partial class form_main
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
            this.components = new System.ComponentModel.Container();
            this.button_settings = new System.Windows.Forms.Button();
            this.button_tip = new System.Windows.Forms.ToolTip(this.components);
            this.quit_label = new System.Windows.Forms.Label();
            this.but_rec = new System.Windows.Forms.Label();
            this.but_page = new System.Windows.Forms.Label();
            this.but_mux = new System.Windows.Forms.Label();
            this.but_replay = new System.Windows.Forms.Label();
            this.but_pub = new System.Windows.Forms.Label();
            this.text_memo = new System.Windows.Forms.RichTextBox();
            this.but_memo = new System.Windows.Forms.Label();
            this.browser_panel = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.browser_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // button_settings
            // 
            this.button_settings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_settings.AutoSize = true;
            this.button_settings.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.button_settings.Font = new System.Drawing.Font("宋体", 9F);
            this.button_settings.Location = new System.Drawing.Point(889, 22);
            this.button_settings.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.button_settings.Name = "button_settings";
            this.button_settings.Size = new System.Drawing.Size(75, 34);
            this.button_settings.TabIndex = 1;
            this.button_settings.Text = "切换账号";
            this.button_settings.UseVisualStyleBackColor = false;
            this.button_settings.Click += new System.EventHandler(this.button_settings_click);
            // 
            // quit_label
            // 
            this.quit_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.quit_label.AutoSize = true;
            this.quit_label.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.quit_label.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.quit_label.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.quit_label.Location = new System.Drawing.Point(808, 22);
            this.quit_label.Name = "quit_label";
            this.quit_label.Padding = new System.Windows.Forms.Padding(10);
            this.quit_label.Size = new System.Drawing.Size(75, 34);
            this.quit_label.TabIndex = 0;
            this.quit_label.Text = "返回列表";
            this.quit_label.Click += new System.EventHandler(this.but_backward_click);
            // 
            // but_rec
            // 
            this.but_rec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.but_rec.AutoSize = true;
            this.but_rec.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.but_rec.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.but_rec.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.but_rec.Location = new System.Drawing.Point(808, 68);
            this.but_rec.Name = "but_rec";
            this.but_rec.Padding = new System.Windows.Forms.Padding(10);
            this.but_rec.Size = new System.Drawing.Size(75, 34);
            this.but_rec.TabIndex = 2;
            this.but_rec.Text = "录制课程";
            this.but_rec.Click += new System.EventHandler(this.but_rec_click);
            // 
            // but_page
            // 
            this.but_page.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.but_page.AutoSize = true;
            this.but_page.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.but_page.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.but_page.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.but_page.Location = new System.Drawing.Point(889, 68);
            this.but_page.Name = "but_page";
            this.but_page.Padding = new System.Windows.Forms.Padding(10);
            this.but_page.Size = new System.Drawing.Size(75, 34);
            this.but_page.TabIndex = 3;
            this.but_page.Text = "重录本页";
            this.but_page.Click += new System.EventHandler(this.but_repage_Click);
            // 
            // but_mux
            // 
            this.but_mux.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.but_mux.AutoSize = true;
            this.but_mux.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.but_mux.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.but_mux.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.but_mux.Location = new System.Drawing.Point(808, 113);
            this.but_mux.Name = "but_mux";
            this.but_mux.Padding = new System.Windows.Forms.Padding(10);
            this.but_mux.Size = new System.Drawing.Size(75, 34);
            this.but_mux.TabIndex = 4;
            this.but_mux.Text = "导入音频";
            this.but_mux.Click += new System.EventHandler(this.but_mux_click);
            // 
            // but_replay
            // 
            this.but_replay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.but_replay.AutoSize = true;
            this.but_replay.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.but_replay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.but_replay.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.but_replay.Location = new System.Drawing.Point(889, 113);
            this.but_replay.Name = "but_replay";
            this.but_replay.Padding = new System.Windows.Forms.Padding(10);
            this.but_replay.Size = new System.Drawing.Size(75, 34);
            this.but_replay.TabIndex = 5;
            this.but_replay.Text = "播放试听";
            this.but_replay.Click += new System.EventHandler(this.but_replay_Click);
            // 
            // but_pub
            // 
            this.but_pub.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.but_pub.AutoSize = true;
            this.but_pub.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.but_pub.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.but_pub.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.but_pub.Location = new System.Drawing.Point(889, 157);
            this.but_pub.Name = "but_pub";
            this.but_pub.Padding = new System.Windows.Forms.Padding(10);
            this.but_pub.Size = new System.Drawing.Size(75, 34);
            this.but_pub.TabIndex = 7;
            this.but_pub.Text = "保存发布";
            this.but_pub.Click += new System.EventHandler(this.but_pub_Click);
            // 
            // text_memo
            // 
            this.text_memo.AcceptsTab = true;
            this.text_memo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.text_memo.Location = new System.Drawing.Point(793, 209);
            this.text_memo.Name = "text_memo";
            this.text_memo.Size = new System.Drawing.Size(179, 391);
            this.text_memo.TabIndex = 8;
            this.text_memo.Text = "";
            // 
            // but_memo
            // 
            this.but_memo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.but_memo.AutoSize = true;
            this.but_memo.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.but_memo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.but_memo.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.but_memo.Location = new System.Drawing.Point(808, 157);
            this.but_memo.Name = "but_memo";
            this.but_memo.Padding = new System.Windows.Forms.Padding(10);
            this.but_memo.Size = new System.Drawing.Size(75, 34);
            this.but_memo.TabIndex = 6;
            this.but_memo.Text = "导入讲稿";
            this.but_memo.Click += new System.EventHandler(this.but_memo_Click);
            // 
            // browser_panel
            // 
            this.browser_panel.BackColor = System.Drawing.Color.Transparent;
            this.browser_panel.Controls.Add(this.pictureBox1);
            this.browser_panel.Dock = System.Windows.Forms.DockStyle.Left;
            this.browser_panel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.browser_panel.Location = new System.Drawing.Point(0, 0);
            this.browser_panel.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.browser_panel.Name = "browser_panel";
            this.browser_panel.Size = new System.Drawing.Size(787, 612);
            this.browser_panel.TabIndex = 9;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Image = global::WelneVel.Properties.Resources.logo_whitebg_940x803;
            this.pictureBox1.Location = new System.Drawing.Point(744, 565);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(30, 26);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // form_main
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.ClientSize = new System.Drawing.Size(976, 612);
            this.Controls.Add(this.browser_panel);
            this.Controls.Add(this.but_mux);
            this.Controls.Add(this.but_rec);
            this.Controls.Add(this.text_memo);
            this.Controls.Add(this.but_memo);
            this.Controls.Add(this.but_page);
            this.Controls.Add(this.but_pub);
            this.Controls.Add(this.but_replay);
            this.Controls.Add(this.quit_label);
            this.Controls.Add(this.button_settings);
            this.Name = "form_main";
            this.Text = "微演示";
            this.Load += new System.EventHandler(this.form_main_Load);
            this.SizeChanged += new System.EventHandler(this.MainFormSizeChanged);
            this.browser_panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
