/*
 * Provides the shared frame of a four-step wizard: a white step flow on the left with one labelled
 * panel per step, a bottom button bar, and a StepPages array that derived wizards fill. The
 * constructor lays out these controls and then calls the virtual InitializePages. Derived code
 * switches steps with ShowStep and can hide the step flow with HideProgressIndicator.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlbeTec
{
	/// <summary>
	/// Base of the step wizards: the step flow down the left side (the wizard's progress
	/// indicator), the button bar with Back, Next, Finish and Cancel, and one page per step.
	/// </summary>
	public class wizardform : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.Panel Stepflow_Panel;
		protected System.Windows.Forms.Panel Stepflow_Step1;
		protected System.Windows.Forms.Panel Stepflow_Step2;
		protected System.Windows.Forms.Panel Stepflow_Step3;
		protected System.Windows.Forms.Panel Stepflow_Step4;
		protected System.Windows.Forms.Label Stepflow_Step1Label;
		protected System.Windows.Forms.Label Stepflow_Step2Label;
		protected System.Windows.Forms.Label Stepflow_Step3Label;
		protected System.Windows.Forms.Label Stepflow_Step4Label;
		protected System.Windows.Forms.Panel Button_Panel;
		/// <summary>
		/// No Click handlers are attached to the four buttons here, so the derived wizard must wire
		/// the navigation.
		/// </summary>
		protected System.Windows.Forms.Button btn__Back;
		protected System.Windows.Forms.Button btn__Next;
		protected System.Windows.Forms.Button btn__Finish;
		protected System.Windows.Forms.Button btn__Cancel;
		/// <summary>
		/// The page shown for each step, indexed by WizardSteps; the derived wizard fills it in
		/// InitializePages.
		/// </summary>
		protected System.Windows.Forms.Control[] StepPages;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The derived wizard's pages are created here too, through InitializePages, so they exist
		/// before the derived constructor body runs.
		/// </summary>
		public wizardform()
		{
			InitializeComponent();
			// This virtual call runs inside the base constructor, so an override cannot rely on
			// anything its own class's constructor body sets.
			InitializePages();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Creates the derived wizard's page controls and fills StepPages.
		/// </summary>
		protected virtual void InitializePages()
		{
		}

		/// <summary>
		/// Shows the page of the step and hides the others, then repaints the step flow so that
		/// the current step is drawn highlighted.
		/// </summary>
		protected virtual void ShowStep( WizardSteps NextStep )
		{
			// If no override fills StepPages, the array stays null and only the repaint below
			// happens.
			if( StepPages != null )
			{
				for( int ntPageIdx= 0; ntPageIdx < StepPages.Length; ++ntPageIdx )
				{
					// Pages are matched by position: for step value 2, only StepPages[2] becomes
					// visible. Null entries are skipped, so a step with no page leaves every page
					// hidden.
					if( StepPages[ ntPageIdx ] != null )
						StepPages[ ntPageIdx ].Visible= ( ntPageIdx == (int)NextStep );
				}
			}

			// All four panels are invalidated so that the previously current step is redrawn as
			// well as the new one.
			Stepflow_Step1.Invalidate();
			Stepflow_Step2.Invalidate();
			Stepflow_Step3.Invalidate();
			Stepflow_Step4.Invalidate();
		}

		/// <summary>
		/// true hides the step flow, leaving its place to whatever the derived wizard shows
		/// there; false shows it again.
		/// </summary>
		protected virtual void HideProgressIndicator( bool bHide )
		{
			Stepflow_Panel.Visible= !bHide;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor
		/// </summary>
		private void InitializeComponent()
		{
			this.Stepflow_Panel = new System.Windows.Forms.Panel();
			this.Stepflow_Step1 = new System.Windows.Forms.Panel();
			this.Stepflow_Step1Label = new System.Windows.Forms.Label();
			this.Stepflow_Step2 = new System.Windows.Forms.Panel();
			this.Stepflow_Step2Label = new System.Windows.Forms.Label();
			this.Stepflow_Step3 = new System.Windows.Forms.Panel();
			this.Stepflow_Step3Label = new System.Windows.Forms.Label();
			this.Stepflow_Step4 = new System.Windows.Forms.Panel();
			this.Stepflow_Step4Label = new System.Windows.Forms.Label();
			this.Button_Panel = new System.Windows.Forms.Panel();
			this.btn__Back = new System.Windows.Forms.Button();
			this.btn__Next = new System.Windows.Forms.Button();
			this.btn__Finish = new System.Windows.Forms.Button();
			this.btn__Cancel = new System.Windows.Forms.Button();
			this.Stepflow_Panel.SuspendLayout();
			this.Stepflow_Step1.SuspendLayout();
			this.Stepflow_Step2.SuspendLayout();
			this.Stepflow_Step3.SuspendLayout();
			this.Stepflow_Step4.SuspendLayout();
			this.Button_Panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// Stepflow_Panel
			// 
			this.Stepflow_Panel.BackColor = System.Drawing.Color.White;
			this.Stepflow_Panel.Controls.Add(this.Stepflow_Step1);
			this.Stepflow_Panel.Controls.Add(this.Stepflow_Step2);
			this.Stepflow_Panel.Controls.Add(this.Stepflow_Step3);
			this.Stepflow_Panel.Controls.Add(this.Stepflow_Step4);
			this.Stepflow_Panel.Location = new System.Drawing.Point(0, 0);
			this.Stepflow_Panel.Name = "Stepflow_Panel";
			this.Stepflow_Panel.Size = new System.Drawing.Size(152, 368);
			this.Stepflow_Panel.TabIndex = 0;
			// 
			// Stepflow_Step1
			// 
			this.Stepflow_Step1.Controls.Add(this.Stepflow_Step1Label);
			this.Stepflow_Step1.Location = new System.Drawing.Point(8, 16);
			this.Stepflow_Step1.Name = "Stepflow_Step1";
			this.Stepflow_Step1.Size = new System.Drawing.Size(136, 40);
			this.Stepflow_Step1.TabIndex = 0;
			// 
			// Stepflow_Step1Label
			// 
			this.Stepflow_Step1Label.BackColor = System.Drawing.Color.Transparent;
			this.Stepflow_Step1Label.Location = new System.Drawing.Point(4, 4);
			this.Stepflow_Step1Label.Name = "Stepflow_Step1Label";
			this.Stepflow_Step1Label.Size = new System.Drawing.Size(128, 32);
			this.Stepflow_Step1Label.TabIndex = 0;
			this.Stepflow_Step1Label.Text = "1. Select Files";
			// 
			// Stepflow_Step2
			// 
			this.Stepflow_Step2.Controls.Add(this.Stepflow_Step2Label);
			this.Stepflow_Step2.Location = new System.Drawing.Point(8, 64);
			this.Stepflow_Step2.Name = "Stepflow_Step2";
			this.Stepflow_Step2.Size = new System.Drawing.Size(136, 40);
			this.Stepflow_Step2.TabIndex = 1;
			// 
			// Stepflow_Step2Label
			// 
			this.Stepflow_Step2Label.BackColor = System.Drawing.Color.Transparent;
			this.Stepflow_Step2Label.Location = new System.Drawing.Point(4, 4);
			this.Stepflow_Step2Label.Name = "Stepflow_Step2Label";
			this.Stepflow_Step2Label.Size = new System.Drawing.Size(128, 32);
			this.Stepflow_Step2Label.TabIndex = 0;
			this.Stepflow_Step2Label.Text = "2. Choose Destination";
			// 
			// Stepflow_Step3
			// 
			this.Stepflow_Step3.Controls.Add(this.Stepflow_Step3Label);
			this.Stepflow_Step3.Location = new System.Drawing.Point(8, 112);
			this.Stepflow_Step3.Name = "Stepflow_Step3";
			this.Stepflow_Step3.Size = new System.Drawing.Size(136, 40);
			this.Stepflow_Step3.TabIndex = 2;
			// 
			// Stepflow_Step3Label
			// 
			this.Stepflow_Step3Label.BackColor = System.Drawing.Color.Transparent;
			this.Stepflow_Step3Label.Location = new System.Drawing.Point(4, 4);
			this.Stepflow_Step3Label.Name = "Stepflow_Step3Label";
			this.Stepflow_Step3Label.Size = new System.Drawing.Size(128, 32);
			this.Stepflow_Step3Label.TabIndex = 0;
			this.Stepflow_Step3Label.Text = "3. Set Schedule";
			// 
			// Stepflow_Step4
			// 
			this.Stepflow_Step4.Controls.Add(this.Stepflow_Step4Label);
			this.Stepflow_Step4.Location = new System.Drawing.Point(8, 160);
			this.Stepflow_Step4.Name = "Stepflow_Step4";
			this.Stepflow_Step4.Size = new System.Drawing.Size(136, 40);
			this.Stepflow_Step4.TabIndex = 3;
			// 
			// Stepflow_Step4Label
			// 
			this.Stepflow_Step4Label.BackColor = System.Drawing.Color.Transparent;
			this.Stepflow_Step4Label.Location = new System.Drawing.Point(4, 4);
			this.Stepflow_Step4Label.Name = "Stepflow_Step4Label";
			this.Stepflow_Step4Label.Size = new System.Drawing.Size(128, 32);
			this.Stepflow_Step4Label.TabIndex = 0;
			this.Stepflow_Step4Label.Text = "4. Name Profile";
			// 
			// Button_Panel
			// 
			this.Button_Panel.Controls.Add(this.btn__Back);
			this.Button_Panel.Controls.Add(this.btn__Next);
			this.Button_Panel.Controls.Add(this.btn__Finish);
			this.Button_Panel.Controls.Add(this.btn__Cancel);
			this.Button_Panel.Location = new System.Drawing.Point(0, 368);
			this.Button_Panel.Name = "Button_Panel";
			this.Button_Panel.Size = new System.Drawing.Size(600, 48);
			this.Button_Panel.TabIndex = 2;
			// 
			// btn__Back
			// 
			this.btn__Back.Location = new System.Drawing.Point(264, 12);
			this.btn__Back.Name = "btn__Back";
			this.btn__Back.Size = new System.Drawing.Size(75, 23);
			this.btn__Back.TabIndex = 0;
			this.btn__Back.Text = "< Back";
			// 
			// btn__Next
			// 
			this.btn__Next.Location = new System.Drawing.Point(344, 12);
			this.btn__Next.Name = "btn__Next";
			this.btn__Next.Size = new System.Drawing.Size(75, 23);
			this.btn__Next.TabIndex = 1;
			this.btn__Next.Text = "Next >";
			// 
			// btn__Finish
			// 
			this.btn__Finish.Location = new System.Drawing.Point(424, 12);
			this.btn__Finish.Name = "btn__Finish";
			this.btn__Finish.Size = new System.Drawing.Size(75, 23);
			this.btn__Finish.TabIndex = 2;
			this.btn__Finish.Text = "Finish";
			// 
			// btn__Cancel
			// 
			this.btn__Cancel.Location = new System.Drawing.Point(512, 12);
			this.btn__Cancel.Name = "btn__Cancel";
			this.btn__Cancel.Size = new System.Drawing.Size(75, 23);
			this.btn__Cancel.TabIndex = 3;
			this.btn__Cancel.Text = "Cancel";
			// 
			// wizardform
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(600, 416);
			this.Controls.Add(this.Button_Panel);
			this.Controls.Add(this.Stepflow_Panel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "wizardform";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Backup Profile";
			this.Stepflow_Panel.ResumeLayout(false);
			this.Stepflow_Step1.ResumeLayout(false);
			this.Stepflow_Step2.ResumeLayout(false);
			this.Stepflow_Step3.ResumeLayout(false);
			this.Stepflow_Step4.ResumeLayout(false);
			this.Button_Panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
