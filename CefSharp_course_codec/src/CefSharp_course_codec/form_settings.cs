/*
 * Builds a fixed-size dialog in code: three labelled text rows, a browse button beside the folder
 * row, and OK and cancel buttons. The browse button opens a folder picker that starts at the
 * folder box's current text and copies the chosen path back into the box. OK makes the folder end
 * in a separator and creates it. If creating it fails, OK shows the error and leaves the dialog
 * open with clicked_ok still false. Otherwise it records which boxes the user edited and closes.
 * Cancel and Esc close without touching the public fields.
 */
namespace CefSharp_course_codec
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    // Account and folder dialog. form_main fills text_username, text_password ("********" for a saved password),
    // text_folder and workdir, shows it, and on clicked_ok reads back the user name, the password when
    // pwdchanged, the work folder from workdir, and whether the user name or password was changed.
    public class form_settings : Form
    {
        public string workdir = "";
        public bool clicked_ok;
        public bool usrchanged;
        public bool pwdchanged;
        private TextBox text_username = new TextBox { Name = "text_username" };
        private TextBox text_password = new TextBox { Name = "text_password", PasswordChar = '*' };
        private TextBox text_folder = new TextBox { Name = "text_folder" };

        public form_settings()
        {
            this.Text = "账号设置";
            this.ClientSize = new Size(400, 160);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            AddRow("用户名", text_username, 15);
            AddRow("密码", text_password, 50);
            AddRow("工作目录", text_folder, 85);
            // The folder box shrinks by 40 pixels so that the browse button fits in the row: the
            // box now runs from x 90 to 340, and the button starts at 345.
            text_folder.Width -= 40;
            Button but_folder = new Button { Text = "...", Location = new Point(345, 84), Size = new Size(35, 23) };
            but_folder.Click += but_folder_Click;
            Button but_ok = new Button { Name = "but_ok", Text = "确定", Location = new Point(220, 122) };
            but_ok.Click += but_ok_Click;
            Button but_cancel = new Button { Text = "取消", Location = new Point(305, 122), DialogResult = DialogResult.Cancel };
            this.Controls.AddRange(new Control[] { but_folder, but_ok, but_cancel });
            // Enter clicks OK and Esc clicks cancel. When the dialog is shown modally, the cancel
            // button's DialogResult closes it without running but_ok_Click.
            this.AcceptButton = but_ok;
            this.CancelButton = but_cancel;
        }

        private void AddRow(string title, TextBox box, int y)
        {
            box.Location = new Point(90, y);
            box.Width = 290;
            this.Controls.Add(new Label { Text = title, Location = new Point(15, y + 3), AutoSize = true });
            this.Controls.Add(box);
        }

        private void but_folder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fDialog = new FolderBrowserDialog { SelectedPath = text_folder.Text };
            if (fDialog.ShowDialog() == DialogResult.OK)
            {
                text_folder.Text = fDialog.SelectedPath;
            }
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            // form_main appends file names to the work folder, so it ends with a separator.
            workdir = text_folder.Text.Trim();
            // Either separator is accepted. For example, "D:\work" gains a separator, while
            // "D:/work/" stays as it is. An empty box becomes a lone separator.
            if (!workdir.EndsWith("\\") && !workdir.EndsWith("/"))
            {
                workdir += Path.DirectorySeparatorChar;
            }
            try
            {
                // CreateDirectory does nothing for a folder that already exists, so an existing
                // folder passes this step.
                Directory.CreateDirectory(workdir);
            }
            catch (Exception ex)
            {
                MessageBox.Show("工作目录无法创建：" + ex.Message);
                // Returning here keeps the dialog open with clicked_ok false, so the user can
                // correct the path. workdir already holds the new text at this point.
                return;
            }
            // TextBox.Modified is set only by user edits; setting Text from code resets it. These
            // flags therefore tell whether the user typed into the boxes after form_main filled
            // them.
            usrchanged = text_username.Modified;
            pwdchanged = text_password.Modified;
            clicked_ok = true;
            this.Close();
        }
    }
}
