/*
 * Puts a search user control inside a borderless form with no taskbar entry and lets Enter and
 * Escape drive searching and hiding. The abstract base builds that form around the control itself,
 * sends key-down messages to abstract hooks and draws a grey frame. The derived class hides the
 * form and tells the publisher, and can snapshot and restore input values across a whole control
 * tree. A snapshot maps control names to detached copies of the same control type, so restoring
 * works only on a tree whose names match the one collected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
	/// <summary>
	/// Base for search panels shown in a floating form; subclasses supply what hiding, Enter and
	/// Escape do.
	/// </summary>
	public abstract class UGCommonSearchControl : UserControl
	{
		protected UGController mPublisher;
		/// <summary>
		/// Only ever grows: InitializeAdvancedSearchForm raises each dimension to the control's
		/// current size, so a control 500 wide reports a default width of 500, not 434.
		/// </summary>
		protected Size _defaultSize = new Size(434, 354);

		protected override Size DefaultSize
		{
			get { return _defaultSize; }
		}
		protected Form AdvancedSearchForm;

		/// <summary>
		/// Static, so one flag covers every instance; while it is true the derived
		/// HideAdvancedSearch returns without hiding anything.
		/// </summary>
		public static bool PreventCloseOnLoseFocus;

		public bool SearchFormVisible
		{
			get
			{
				// False until InitializeAdvancedSearchForm has created the form, and false again
				// once it is hidden.
				return AdvancedSearchForm != null && AdvancedSearchForm.Visible;
			}
		}

		/// <summary>
		/// логирует
		/// </summary>
		/// <param name="type"></param>
		/// <param name="text"></param>
		private void Log(LogType type, string text)
		{
			Logger.Log(type, string.Format("[UGCommonSearchControl]{0}", text), false);
		}

		protected NodeInfo PreviousLoadedNode;
		/// <summary>
		/// Инициализирует middlewear форму поиска
		/// </summary>
		protected void InitializeAdvancedSearchForm()
		{
			// The form takes the control's current size, and KeyPreview lets it see key presses
			// before the child controls that have focus.
			AdvancedSearchForm = new AdvancedSearchForm()
			{
				FormBorderStyle = FormBorderStyle.None,
				ShowInTaskbar = false,
				ShowIcon = false,
				KeyPreview = true,
				Size = Size,
				StartPosition = FormStartPosition.Manual,
			};
			Panel searchPanel = new Panel()
			{
				BorderStyle = BorderStyle.None,
				Dock = DockStyle.Fill,
				BackColor = Color.Transparent
			};
			// Reparents this control into the panel, so it is shown inside the new form from now
			// on.
			searchPanel.Controls.Add(this);
			if (DefaultSize.Width < Width)
			{
				_defaultSize.Width = Width;
			}
			if (DefaultSize.Height < Height)
			{
				_defaultSize.Height = Height;
			}

			AdvancedSearchForm.Controls.Add(searchPanel);
			// Escape reaching the form hides the search through the subclass's HideAdvancedSearch.
			AdvancedSearchForm.KeyDown += OnRtSearchFormKeyDown;
		}

		/// <summary>
		/// убирает форму поиска
		/// </summary>
		public abstract void HideAdvancedSearch();

		/// <summary>
		/// обработка событий
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var pen = new Pen(Color.FromArgb(180, 180, 180), 1);
			// Width - 1 and Height - 1 keep the 1-pixel frame's right and bottom edges inside the
			// client area.
			e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
		}

		/// <summary>
		/// обработка нажатий клавиатуры
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRtSearchFormKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.KeyCode == Keys.Escape)
				{
					HideAdvancedSearch();
				}
			}
			catch (Exception ex)
			{
				Log(LogType.Error, "OnRtSearchFormKeyDown Error: " + ex.Message + " " + ex.StackTrace);
			}
		}

		public abstract void CheckStartSearch();

		public abstract void OnEscapePressed();

		protected override bool ProcessKeyPreview(ref Message m)
		{
			try
			{
				// 256 is the Win32 WM_KEYDOWN message; 13 and 27 are the virtual-key codes for
				// Enter and Escape.
				if (m.Msg == 256)
				{
					if (m.WParam.ToInt32() == 13)
					{
						CheckStartSearch();
					}
					if (m.WParam.ToInt32() == 27)
					{
						OnEscapePressed();
					}
				}
			}
			catch (Exception ex)
			{
				Log(LogType.Error, "ProcessKeyPreview Error: " + ex.Message + " " + ex.StackTrace);
			}

			// Always hands the message on, so these hooks never swallow the key.
			return base.ProcessKeyPreview(ref m);
		}
	}

	public class MiddleSearchControlClass : UGCommonSearchControl
	{
		public override void HideAdvancedSearch()
		{
			if (PreventCloseOnLoseFocus)
			{
				return;
			}
			// Assumes InitializeAdvancedSearchForm has run; the publisher is notified only after
			// the form is hidden.
			this.AdvancedSearchForm.Hide();
			mPublisher.Notify(UGCommand.SearchFormClosed, null, "");
		}

		public override void CheckStartSearch()
		{
		}

		public override void OnEscapePressed()
		{
		}

		/// <summary>
		/// Собирает все контролы и сохраняет значения
		/// </summary>
		public Dictionary<string, Control> CollectControlsSettings(Control mainControl)
		{
			// Keys are control names from the whole tree in one flat map; a repeated name makes
			// Add throw, and the catch then returns only what was gathered so far.
			Dictionary<string, Control> controlsSettings = new Dictionary<string, Control>();
			try
			{
				foreach (Control control in mainControl.Controls)
				{
					if (control is RadioButton)
					{
						var rb = (RadioButton)control;
						controlsSettings.Add(rb.Name, new RadioButton() { Checked = rb.Checked });
					}
					else if (control is ComboBox)
					{
						var cb = (ComboBox)control;
						var newCombo = new ComboBox();
						foreach (var item in cb.Items)
						{
							newCombo.Items.Add(item);
						}
						// Set after the items are copied so the index points into a list of the
						// same length; -1 stays no selection.
						newCombo.SelectedIndex = cb.SelectedIndex;
						controlsSettings.Add(cb.Name, newCombo);
					}
					else if (control is RichTextBox)
					{
						var rtbox = (RichTextBox)control;
						controlsSettings.Add(rtbox.Name, new RichTextBox() { Text = rtbox.Text });
					}
					else if (control is SqlTableField)
					{
						var ctfield = (SqlTableField)control;
						var newTField = new SqlTableField(ctfield.Table);
						newTField.SetControlCheckState(ctfield.IsChecked);
						controlsSettings.Add(ctfield.Name, newTField);
					}
					else if (control is TextBox)
					{
						var tbox = (TextBox)control;
						controlsSettings.Add(tbox.Name, new TextBox() { Text = tbox.Text });
					}
					else if (control is SqlField)
					{
						var ctfield = (SqlField)control;
						var newTField = new SqlField(ctfield.KeyField, true) { Value = ctfield.Value };
						newTField.SetControlCheckState(ctfield.Checked);
						newTField.ConditionIndex = ctfield.ConditionIndex;
						newTField.Value = ctfield.Value;
						controlsSettings.Add(ctfield.Name, newTField);
					}
					else if (control is GroupBox || control is Panel || control is UserControl)
					{
						// Containers are walked recursively and their entries merged into this
						// level's map, so names must be unique across all levels.
						var foundOnNextLevel = CollectControlsSettings(control);
						foreach (var fControl in foundOnNextLevel)
						{
							controlsSettings.Add(fControl.Key, fControl.Value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Log(LogType.Error, "Error saving sql search form state: " + ex.Message, false);
			}
			return controlsSettings;
		}

		/// <summary>
		/// Восстанавливает ранее сохраненные значения контролов
		/// </summary>
		public void RestoreControlsSettings(Control restoringControl, Dictionary<string, Control> controlsSettings)
		{
			try
			{
				// Controls whose names are not in the map keep their current values.
				foreach (Control control in restoringControl.Controls)
				{
					if (control is RadioButton)
					{
						var rb = (RadioButton)control;
						if (controlsSettings.ContainsKey(rb.Name))
						{
							rb.Checked = ((RadioButton)controlsSettings[rb.Name]).Checked;
						}
					}
					else if (control is ComboBox)
					{
						var cb = (ComboBox)control;
						if (controlsSettings.ContainsKey(cb.Name))
						{
							var saved = (ComboBox)controlsSettings[cb.Name];
							// The saved index is applied only when the live list has at least as
							// many items, e.g. 3 saved items with index 2 against 5 live items
							// applies, against 2 live items it is skipped.
							if (saved.Items.Count <= cb.Items.Count)
							{
								cb.SelectedIndex = saved.SelectedIndex;
							}
						}
					}
					else if (control is RichTextBox)
					{
						var rtbox = (RichTextBox)control;
						if (controlsSettings.ContainsKey(control.Name))
						{
							rtbox.Text = ((RichTextBox)controlsSettings[rtbox.Name]).Text;
						}
					}
					else if (control is SqlTableField)
					{
						var ctfield = (SqlTableField)control;
						if (controlsSettings.ContainsKey(ctfield.Name))
						{
							ctfield.SetControlCheckState(((SqlTableField)controlsSettings[ctfield.Name]).IsChecked);
						}
					}
					else if (control is TextBox)
					{
						var tbox = (TextBox)control;
						if (controlsSettings.ContainsKey(tbox.Name))
						{
							tbox.Text = ((TextBox)controlsSettings[tbox.Name]).Text;
						}
					}
					else if (control is SqlField)
					{
						var ctfield = (SqlField)control;
						if (controlsSettings.ContainsKey(ctfield.Name))
						{
							var fieldSettings = (SqlField)controlsSettings[ctfield.Name];
							ctfield.SetControlCheckState(fieldSettings.Checked);
							ctfield.ConditionIndex = fieldSettings.ConditionIndex;
							ctfield.Value = fieldSettings.Value;
							ctfield.Visible = fieldSettings.Visible;
						}
					}
					else if (control is GroupBox || control is Panel || control is UserControl)
					{
						// Nested containers read the same flat map, matching how
						// CollectControlsSettings merged them.
						RestoreControlsSettings(control, controlsSettings);
					}
				}
			}
			catch (Exception ex)
			{
				// An exception stops the walk; controls already restored keep their new values and
				// the rest stay as they were.
				Logger.Log(LogType.Error, "Error restoring sql search form state: " + ex.Message, false);
			}
		}
	}
}
