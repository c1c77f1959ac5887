namespace Sysabex.Workbox.Migrator
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.BindingSource bindingSource1;
        private System.Windows.Forms.Panel StepContentPanel;
        private System.Windows.Forms.Button NextStepButton;
        private System.Windows.Forms.Button PreviousStepButton;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel BannerPanel;
        private System.Windows.Forms.Panel StepNamesPanel;
        private System.Windows.Forms.Label TimerJobLabel;
        private System.Windows.Forms.Label SummaryLabel;
        private System.Windows.Forms.Label MigrationLabel;
        private System.Windows.Forms.Label CountElementsLabel;
        private System.Windows.Forms.Label StartInformationLabel;
        private System.Windows.Forms.Label CopyrightLabel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.StepContentPanel = new System.Windows.Forms.Panel();
            this.NextStepButton = new System.Windows.Forms.Button();
            this.PreviousStepButton = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.BannerPanel = new System.Windows.Forms.Panel();
            this.StepNamesPanel = new System.Windows.Forms.Panel();
            this.TimerJobLabel = new System.Windows.Forms.Label();
            this.SummaryLabel = new System.Windows.Forms.Label();
            this.MigrationLabel = new System.Windows.Forms.Label();
            this.CountElementsLabel = new System.Windows.Forms.Label();
            this.StartInformationLabel = new System.Windows.Forms.Label();
            this.CopyrightLabel = new System.Windows.Forms.Label();
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.StepNamesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // StepContentPanel
            // 
            resources.ApplyResources(this.StepContentPanel, "StepContentPanel");
            this.StepContentPanel.Name = "StepContentPanel";
            // 
            // NextStepButton
            // 
            resources.ApplyResources(this.NextStepButton, "NextStepButton");
            this.NextStepButton.Name = "NextStepButton";
            this.NextStepButton.UseVisualStyleBackColor = true;
            this.NextStepButton.Click += new System.EventHandler(this.NextStepButton_Click);
            // 
            // PreviousStepButton
            // 
            resources.ApplyResources(this.PreviousStepButton, "PreviousStepButton");
            this.PreviousStepButton.Name = "PreviousStepButton";
            this.PreviousStepButton.UseVisualStyleBackColor = true;
            this.PreviousStepButton.Click += new System.EventHandler(this.PreviousStepButton_Click);
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // BannerPanel
            // 
            this.BannerPanel.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.BannerPanel, "BannerPanel");
            this.BannerPanel.Name = "BannerPanel";
            // 
            // StepNamesPanel
            // 
            this.StepNamesPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.StepNamesPanel.Controls.Add(this.TimerJobLabel);
            this.StepNamesPanel.Controls.Add(this.SummaryLabel);
            this.StepNamesPanel.Controls.Add(this.MigrationLabel);
            this.StepNamesPanel.Controls.Add(this.CountElementsLabel);
            this.StepNamesPanel.Controls.Add(this.StartInformationLabel);
            resources.ApplyResources(this.StepNamesPanel, "StepNamesPanel");
            this.StepNamesPanel.Name = "StepNamesPanel";
            // 
            // TimerJobLabel
            // 
            resources.ApplyResources(this.TimerJobLabel, "TimerJobLabel");
            this.TimerJobLabel.Name = "TimerJobLabel";
            // 
            // SummaryLabel
            // 
            resources.ApplyResources(this.SummaryLabel, "SummaryLabel");
            this.SummaryLabel.Name = "SummaryLabel";
            // 
            // MigrationLabel
            // 
            resources.ApplyResources(this.MigrationLabel, "MigrationLabel");
            this.MigrationLabel.Name = "MigrationLabel";
            // 
            // CountElementsLabel
            // 
            resources.ApplyResources(this.CountElementsLabel, "CountElementsLabel");
            this.CountElementsLabel.Name = "CountElementsLabel";
            // 
            // StartInformationLabel
            // 
            resources.ApplyResources(this.StartInformationLabel, "StartInformationLabel");
            this.StartInformationLabel.Name = "StartInformationLabel";
            // 
            // CopyrightLabel
            // 
            resources.ApplyResources(this.CopyrightLabel, "CopyrightLabel");
            this.CopyrightLabel.Name = "CopyrightLabel";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.CopyrightLabel);
            this.Controls.Add(this.StepContentPanel);
            this.Controls.Add(this.StepNamesPanel);
            this.Controls.Add(this.BannerPanel);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.PreviousStepButton);
            this.Controls.Add(this.NextStepButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.StepNamesPanel.ResumeLayout(false);
            this.StepNamesPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
