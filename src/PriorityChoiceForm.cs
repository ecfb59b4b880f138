/*
 * Dialog asking the user to choose between two named mods; the OK button closes it with
 * DialogResult.OK and ModChoice reports which radio button is checked.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Stalker_Mod_Manager {
    class PriorityChoiceForm : Form {
        Panel _bodyPanel;
        TableLayoutPanel _bodyTable;

        Panel _commandPanel;

        Label _mainText;
        RadioButton _mod1Radio;
        RadioButton _mod2Radio;
        Button _okButton;

        void InitializeComponent() {
            _mainText = new Label();
            _commandPanel = new Panel();
            _okButton = new Button();
            _mod1Radio = new RadioButton();
            _mod2Radio = new RadioButton();
            _bodyTable = new TableLayoutPanel();
            _bodyPanel = new Panel();

            _commandPanel.SuspendLayout();
            _bodyTable.SuspendLayout();
            _bodyPanel.SuspendLayout();
            SuspendLayout();

            _mainText.AutoSize = true;
            _mainText.Location = new Point(0, 0);
            _mainText.Margin = new Padding(0, 0, 0, 11);
            _mainText.Size = new Size(266, 42);
            _mainText.TabIndex = 0;
            _mainText.Text = Strings.MainPriorityChoice;
            Experience.MakeDialogMain(_mainText);

            _commandPanel.Controls.Add(_okButton);
            _commandPanel.BackColor = SystemColors.Control;
            _commandPanel.Dock = DockStyle.Bottom;
            _commandPanel.Location = new Point(0, 140);
            _commandPanel.Size = new Size(328, 47);
            _commandPanel.TabIndex = 1;

            _okButton.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            _okButton.Location = new Point(241, 12);
            _okButton.Size = new Size(75, 23);
            _okButton.TabIndex = 0;
            _okButton.Text = Strings.GenericOK;
            _okButton.UseVisualStyleBackColor = true;
            _okButton.Click += new System.EventHandler(_okButton_Click);

            _mod1Radio.AutoSize = true;
            _mod1Radio.Location = new Point(0, 53);
            _mod1Radio.TabIndex = 1;
            _mod1Radio.TabStop = true;
            _mod1Radio.UseVisualStyleBackColor = true;

            _mod2Radio.AutoSize = true;
            _mod2Radio.Location = new Point(0, 79);
            _mod2Radio.TabIndex = 2;
            _mod2Radio.TabStop = true;
            _mod2Radio.UseVisualStyleBackColor = true;

            _bodyTable.Controls.Add(_mod2Radio, 0, 2);
            _bodyTable.Controls.Add(_mod1Radio, 0, 1);
            _bodyTable.Controls.Add(_mainText, 0, 0);
            _bodyTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 400));
            _bodyTable.RowStyles.Add(new RowStyle());
            _bodyTable.RowStyles.Add(new RowStyle());
            _bodyTable.RowStyles.Add(new RowStyle());

            _bodyTable.AutoSize = true;
            _bodyTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _bodyTable.ColumnCount = 1;
            _bodyTable.Dock = DockStyle.Fill;
            _bodyTable.Location = new Point(12, 12);
            _bodyTable.RowCount = 3;
            _bodyTable.TabIndex = 3;

            _bodyPanel.Controls.Add(_bodyTable);
            _bodyPanel.AutoSize = true;
            _bodyPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _bodyPanel.Dock = DockStyle.Fill;
            _bodyPanel.Location = new Point(0, 0);
            _bodyPanel.Padding = new Padding(12);
            _bodyPanel.TabIndex = 4;

            Controls.Add(_bodyPanel);
            Controls.Add(_commandPanel);

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = SystemColors.Window;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;

            Text = Strings.TitlePriorityChoice;
            Experience.MakeDialogBody(this);

            _commandPanel.ResumeLayout(false);
            _bodyTable.ResumeLayout(false);
            _bodyTable.PerformLayout();
            _bodyPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        public PriorityChoiceForm(string mod1, string mod2) {
            InitializeComponent();

            // Fills the %MOD1% and %MOD2% placeholders of the template text set in
            // InitializeComponent, so that call must come first.
            _mainText.Text = _mainText.Text.Replace("%MOD1%", mod1).Replace("%MOD2%", mod2);
            _mod1Radio.Text = mod1;
            _mod2Radio.Text = mod2;
            _mod1Radio.Checked = true;
        }

        public ModChoice ModChoice {
            get { return _mod1Radio.Checked ? ModChoice.Mod1 : ModChoice.Mod2; }
        }

        void _okButton_Click(object sender, System.EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
