using System;
using System.Windows.Forms;
using LordaRio.UI.Controls;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Group box around a DynamicallyControlsPanel of the kind PanelType names; with SetDinamicallyHeight it fits the rows.
    /// </summary>
    public class DynamicallyControlsGroupBox : GroupBox
    {
        public enum PanelsType
        {
            SqlFields,
            SqlSimpleFields,
            SqlTables
        }

        private PanelsType _panelType;
        private DynamicallyControlsPanel _panel;

        public DynamicallyControlsGroupBox()
        {
            CreatePanel();
        }

        public PanelsType PanelType
        {
            get { return _panelType; }
            set
            {
                if (_panelType == value)
                    return;
                _panelType = value;
                CreatePanel();
            }
        }

        public bool SetDinamicallyHeight { get; set; }

        public DynamicallyControlsPanel ControlsPanel
        {
            get { return _panel; }
        }

        public SqlFieldsPanel FieldsPanel
        {
            get { return _panel as SqlFieldsPanel; }
        }

        public void SetGroupBoxText(string text)
        {
            Text = text;
        }

        private void CreatePanel()
        {
            if (_panel != null)
            {
                Controls.Remove(_panel);
                _panel.Dispose();
            }
            switch (_panelType)
            {
                case PanelsType.SqlSimpleFields:
                    _panel = new SqlSimpleFieldsPanel();
                    break;
                case PanelsType.SqlTables:
                    _panel = new SqlTableFieldsPanel();
                    break;
                default:
                    _panel = new SqlFieldsPanel();
                    break;
            }
            _panel.Dock = DockStyle.Fill;
            _panel.FieldsHeightChanged += OnFieldsHeightChanged;
            Controls.Add(_panel);
        }

        private void OnFieldsHeightChanged(object sender, EventArgs e)
        {
            if (SetDinamicallyHeight)
                Height = _panel.GetPreferredFieldsHeight() + Height - DisplayRectangle.Height;
        }
    }
}
