namespace Balance
{
	partial class Form1
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.headerPanel = new System.Windows.Forms.Panel();
			this.headerPanel2 = new System.Windows.Forms.Panel();
			this.headerLabel1 = new System.Windows.Forms.Label();
			this.headerLabel2 = new System.Windows.Forms.Label();
			this.balancePanel = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.ipTextBox = new System.Windows.Forms.TextBox();
			this.readSmsGroupBox = new System.Windows.Forms.GroupBox();
			this.deleteSmsButton = new System.Windows.Forms.Button();
			this.readSmsButton = new System.Windows.Forms.Button();
			this.modemAnswerGroupBox = new System.Windows.Forms.GroupBox();
			this.modemAnswerRichTextBox = new System.Windows.Forms.RichTextBox();
			this.checkBalanceGroupBox = new System.Windows.Forms.GroupBox();
			this.comandLabel = new System.Windows.Forms.Label();
			this.ussdLabel = new System.Windows.Forms.Label();
			this.selectOperatorTextBox = new System.Windows.Forms.TextBox();
			this.requestBalanceButton = new System.Windows.Forms.Button();
			this.selectOperatorRadioButton4 = new System.Windows.Forms.RadioButton();
			this.selectOperatorRadioButton3 = new System.Windows.Forms.RadioButton();
			this.selectOperatorRadioButton2 = new System.Windows.Forms.RadioButton();
			this.selectOperatorRadioButton1 = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.headerPanel.SuspendLayout();
			this.headerPanel2.SuspendLayout();
			this.balancePanel.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.readSmsGroupBox.SuspendLayout();
			this.modemAnswerGroupBox.SuspendLayout();
			this.checkBalanceGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// headerPanel
			// 
			this.headerPanel.BackColor = System.Drawing.Color.Maroon;
			this.headerPanel.Controls.Add(this.label1);
			this.headerPanel.Controls.Add(this.headerPanel2);
			this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerPanel.Location = new System.Drawing.Point(0, 0);
			this.headerPanel.Name = "headerPanel";
			this.headerPanel.Size = new System.Drawing.Size(624, 45);
			this.headerPanel.TabIndex = 5;
			// 
			// headerPanel2
			// 
			this.headerPanel2.Controls.Add(this.headerLabel1);
			this.headerPanel2.Controls.Add(this.headerLabel2);
			this.headerPanel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.headerPanel2.Location = new System.Drawing.Point(0, 0);
			this.headerPanel2.Name = "headerPanel2";
			this.headerPanel2.Size = new System.Drawing.Size(274, 45);
			this.headerPanel2.TabIndex = 4;
			// 
			// headerLabel1
			// 
			this.headerLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.headerLabel1.ForeColor = System.Drawing.Color.White;
			this.headerLabel1.Location = new System.Drawing.Point(5, -1);
			this.headerLabel1.Margin = new System.Windows.Forms.Padding(5);
			this.headerLabel1.Name = "headerLabel1";
			this.headerLabel1.Size = new System.Drawing.Size(153, 45);
			this.headerLabel1.TabIndex = 2;
			this.headerLabel1.Text = "КАРПАН-СО161";
			this.headerLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// headerLabel2
			// 
			this.headerLabel2.Dock = System.Windows.Forms.DockStyle.Right;
			this.headerLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.headerLabel2.ForeColor = System.Drawing.Color.White;
			this.headerLabel2.Location = new System.Drawing.Point(159, 0);
			this.headerLabel2.Margin = new System.Windows.Forms.Padding(5);
			this.headerLabel2.Name = "headerLabel2";
			this.headerLabel2.Size = new System.Drawing.Size(115, 45);
			this.headerLabel2.TabIndex = 2;
			this.headerLabel2.Text = "автоматизированная система оповещения";
			this.headerLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// balancePanel
			// 
			this.balancePanel.BackColor = System.Drawing.Color.White;
			this.balancePanel.Controls.Add(this.groupBox1);
			this.balancePanel.Controls.Add(this.readSmsGroupBox);
			this.balancePanel.Controls.Add(this.modemAnswerGroupBox);
			this.balancePanel.Controls.Add(this.checkBalanceGroupBox);
			this.balancePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.balancePanel.Location = new System.Drawing.Point(0, 45);
			this.balancePanel.Name = "balancePanel";
			this.balancePanel.Size = new System.Drawing.Size(624, 317);
			this.balancePanel.TabIndex = 6;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.ipTextBox);
			this.groupBox1.Location = new System.Drawing.Point(9, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(128, 147);
			this.groupBox1.TabIndex = 25;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "IP-адрес";
			// 
			// ipTextBox
			// 
			this.ipTextBox.Location = new System.Drawing.Point(6, 24);
			this.ipTextBox.Name = "ipTextBox";
			this.ipTextBox.Size = new System.Drawing.Size(111, 20);
			this.ipTextBox.TabIndex = 0;
			this.ipTextBox.Text = "192.168.0.1";
			// 
			// readSmsGroupBox
			// 
			this.readSmsGroupBox.Controls.Add(this.deleteSmsButton);
			this.readSmsGroupBox.Controls.Add(this.readSmsButton);
			this.readSmsGroupBox.Location = new System.Drawing.Point(435, 8);
			this.readSmsGroupBox.Name = "readSmsGroupBox";
			this.readSmsGroupBox.Size = new System.Drawing.Size(181, 147);
			this.readSmsGroupBox.TabIndex = 24;
			this.readSmsGroupBox.TabStop = false;
			this.readSmsGroupBox.Text = "Чтение SMS";
			// 
			// deleteSmsButton
			// 
			this.deleteSmsButton.BackColor = System.Drawing.Color.DimGray;
			this.deleteSmsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.deleteSmsButton.ForeColor = System.Drawing.Color.White;
			this.deleteSmsButton.Location = new System.Drawing.Point(16, 57);
			this.deleteSmsButton.Name = "deleteSmsButton";
			this.deleteSmsButton.Size = new System.Drawing.Size(150, 25);
			this.deleteSmsButton.TabIndex = 20;
			this.deleteSmsButton.Text = "Удалить все SMS";
			this.deleteSmsButton.UseVisualStyleBackColor = false;
			this.deleteSmsButton.Click += new System.EventHandler(this.deleteSmsButton_Click);
			// 
			// readSmsButton
			// 
			this.readSmsButton.BackColor = System.Drawing.Color.DimGray;
			this.readSmsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.readSmsButton.ForeColor = System.Drawing.Color.White;
			this.readSmsButton.Location = new System.Drawing.Point(16, 24);
			this.readSmsButton.Name = "readSmsButton";
			this.readSmsButton.Size = new System.Drawing.Size(150, 25);
			this.readSmsButton.TabIndex = 20;
			this.readSmsButton.Text = "Прочитать SMS";
			this.readSmsButton.UseVisualStyleBackColor = false;
			this.readSmsButton.Click += new System.EventHandler(this.readSmsButton_Click);
			// 
			// modemAnswerGroupBox
			// 
			this.modemAnswerGroupBox.Controls.Add(this.modemAnswerRichTextBox);
			this.modemAnswerGroupBox.Location = new System.Drawing.Point(9, 161);
			this.modemAnswerGroupBox.Name = "modemAnswerGroupBox";
			this.modemAnswerGroupBox.Padding = new System.Windows.Forms.Padding(5);
			this.modemAnswerGroupBox.Size = new System.Drawing.Size(607, 144);
			this.modemAnswerGroupBox.TabIndex = 22;
			this.modemAnswerGroupBox.TabStop = false;
			this.modemAnswerGroupBox.Text = "Ответ модема";
			// 
			// modemAnswerRichTextBox
			// 
			this.modemAnswerRichTextBox.BackColor = System.Drawing.Color.White;
			this.modemAnswerRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.modemAnswerRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.modemAnswerRichTextBox.Location = new System.Drawing.Point(5, 18);
			this.modemAnswerRichTextBox.Name = "modemAnswerRichTextBox";
			this.modemAnswerRichTextBox.ReadOnly = true;
			this.modemAnswerRichTextBox.Size = new System.Drawing.Size(597, 121);
			this.modemAnswerRichTextBox.TabIndex = 0;
			this.modemAnswerRichTextBox.Text = "";
			// 
			// checkBalanceGroupBox
			// 
			this.checkBalanceGroupBox.Controls.Add(this.comandLabel);
			this.checkBalanceGroupBox.Controls.Add(this.ussdLabel);
			this.checkBalanceGroupBox.Controls.Add(this.selectOperatorTextBox);
			this.checkBalanceGroupBox.Controls.Add(this.requestBalanceButton);
			this.checkBalanceGroupBox.Controls.Add(this.selectOperatorRadioButton4);
			this.checkBalanceGroupBox.Controls.Add(this.selectOperatorRadioButton3);
			this.checkBalanceGroupBox.Controls.Add(this.selectOperatorRadioButton2);
			this.checkBalanceGroupBox.Controls.Add(this.selectOperatorRadioButton1);
			this.checkBalanceGroupBox.Location = new System.Drawing.Point(143, 8);
			this.checkBalanceGroupBox.Name = "checkBalanceGroupBox";
			this.checkBalanceGroupBox.Size = new System.Drawing.Size(286, 147);
			this.checkBalanceGroupBox.TabIndex = 21;
			this.checkBalanceGroupBox.TabStop = false;
			this.checkBalanceGroupBox.Text = "Проверка баланса";
			// 
			// comandLabel
			// 
			this.comandLabel.AutoSize = true;
			this.comandLabel.Location = new System.Drawing.Point(25, 122);
			this.comandLabel.Name = "comandLabel";
			this.comandLabel.Size = new System.Drawing.Size(84, 13);
			this.comandLabel.TabIndex = 23;
			this.comandLabel.Text = "USSD-команда";
			// 
			// ussdLabel
			// 
			this.ussdLabel.AutoSize = true;
			this.ussdLabel.Location = new System.Drawing.Point(32, 124);
			this.ussdLabel.Name = "ussdLabel";
			this.ussdLabel.Size = new System.Drawing.Size(0, 13);
			this.ussdLabel.TabIndex = 22;
			// 
			// selectOperatorTextBox
			// 
			this.selectOperatorTextBox.Location = new System.Drawing.Point(124, 119);
			this.selectOperatorTextBox.Name = "selectOperatorTextBox";
			this.selectOperatorTextBox.Size = new System.Drawing.Size(150, 20);
			this.selectOperatorTextBox.TabIndex = 21;
			this.selectOperatorTextBox.Text = "*100#";
			// 
			// requestBalanceButton
			// 
			this.requestBalanceButton.BackColor = System.Drawing.Color.DimGray;
			this.requestBalanceButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.requestBalanceButton.ForeColor = System.Drawing.Color.White;
			this.requestBalanceButton.Location = new System.Drawing.Point(124, 24);
			this.requestBalanceButton.Name = "requestBalanceButton";
			this.requestBalanceButton.Size = new System.Drawing.Size(150, 25);
			this.requestBalanceButton.TabIndex = 20;
			this.requestBalanceButton.Text = "Отправить запрос";
			this.requestBalanceButton.UseVisualStyleBackColor = false;
			this.requestBalanceButton.Click += new System.EventHandler(this.requestBalanceButton_Click);
			// 
			// selectOperatorRadioButton4
			// 
			this.selectOperatorRadioButton4.AutoSize = true;
			this.selectOperatorRadioButton4.Location = new System.Drawing.Point(8, 88);
			this.selectOperatorRadioButton4.Name = "selectOperatorRadioButton4";
			this.selectOperatorRadioButton4.Size = new System.Drawing.Size(56, 17);
			this.selectOperatorRadioButton4.TabIndex = 0;
			this.selectOperatorRadioButton4.Text = "Теле2";
			this.selectOperatorRadioButton4.UseVisualStyleBackColor = true;
			this.selectOperatorRadioButton4.CheckedChanged += new System.EventHandler(this.selectOperatorRadioButton_CheckedChanged);
			// 
			// selectOperatorRadioButton3
			// 
			this.selectOperatorRadioButton3.AutoSize = true;
			this.selectOperatorRadioButton3.Location = new System.Drawing.Point(8, 65);
			this.selectOperatorRadioButton3.Name = "selectOperatorRadioButton3";
			this.selectOperatorRadioButton3.Size = new System.Drawing.Size(71, 17);
			this.selectOperatorRadioButton3.TabIndex = 0;
			this.selectOperatorRadioButton3.Text = "Мегафон";
			this.selectOperatorRadioButton3.UseVisualStyleBackColor = true;
			this.selectOperatorRadioButton3.CheckedChanged += new System.EventHandler(this.selectOperatorRadioButton_CheckedChanged);
			// 
			// selectOperatorRadioButton2
			// 
			this.selectOperatorRadioButton2.AutoSize = true;
			this.selectOperatorRadioButton2.Location = new System.Drawing.Point(8, 42);
			this.selectOperatorRadioButton2.Name = "selectOperatorRadioButton2";
			this.selectOperatorRadioButton2.Size = new System.Drawing.Size(62, 17);
			this.selectOperatorRadioButton2.TabIndex = 0;
			this.selectOperatorRadioButton2.Text = "Билайн";
			this.selectOperatorRadioButton2.UseVisualStyleBackColor = true;
			this.selectOperatorRadioButton2.CheckedChanged += new System.EventHandler(this.selectOperatorRadioButton_CheckedChanged);
			// 
			// selectOperatorRadioButton1
			// 
			this.selectOperatorRadioButton1.AutoSize = true;
			this.selectOperatorRadioButton1.Checked = true;
			this.selectOperatorRadioButton1.Location = new System.Drawing.Point(8, 19);
			this.selectOperatorRadioButton1.Name = "selectOperatorRadioButton1";
			this.selectOperatorRadioButton1.Size = new System.Drawing.Size(48, 17);
			this.selectOperatorRadioButton1.TabIndex = 0;
			this.selectOperatorRadioButton1.TabStop = true;
			this.selectOperatorRadioButton1.Text = "МТС";
			this.selectOperatorRadioButton1.UseVisualStyleBackColor = true;
			this.selectOperatorRadioButton1.CheckedChanged += new System.EventHandler(this.selectOperatorRadioButton_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Right;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(479, 0);
			this.label1.Margin = new System.Windows.Forms.Padding(5);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(145, 45);
			this.label1.TabIndex = 6;
			this.label1.Text = "ООО \"Северный Связист\" vendor.example";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(624, 362);
			this.Controls.Add(this.balancePanel);
			this.Controls.Add(this.headerPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(640, 400);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(640, 400);
			this.Name = "Form1";
			this.Text = "Balance";
			this.headerPanel.ResumeLayout(false);
			this.headerPanel2.ResumeLayout(false);
			this.balancePanel.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.readSmsGroupBox.ResumeLayout(false);
			this.modemAnswerGroupBox.ResumeLayout(false);
			this.checkBalanceGroupBox.ResumeLayout(false);
			this.checkBalanceGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
		private System.Windows.Forms.Panel headerPanel;
		private System.Windows.Forms.Panel headerPanel2;
		private System.Windows.Forms.Label headerLabel1;
		private System.Windows.Forms.Label headerLabel2;
		private System.Windows.Forms.Panel balancePanel;
		private System.Windows.Forms.GroupBox readSmsGroupBox;
		private System.Windows.Forms.Button deleteSmsButton;
		private System.Windows.Forms.Button readSmsButton;
		private System.Windows.Forms.GroupBox modemAnswerGroupBox;
		private System.Windows.Forms.RichTextBox modemAnswerRichTextBox;
		private System.Windows.Forms.GroupBox checkBalanceGroupBox;
		private System.Windows.Forms.Label ussdLabel;
		private System.Windows.Forms.Button requestBalanceButton;
		private System.Windows.Forms.RadioButton selectOperatorRadioButton4;
		private System.Windows.Forms.RadioButton selectOperatorRadioButton3;
		private System.Windows.Forms.RadioButton selectOperatorRadioButton2;
		private System.Windows.Forms.RadioButton selectOperatorRadioButton1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox ipTextBox;
		private System.Windows.Forms.Label comandLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox selectOperatorTextBox;
	}
}
