using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Banner of the demo edition: how long the demo still runs, a link to order the full version, a close button.
    /// </summary>
    public class UGDemoBanner : UGContainer
    {
        private const int DemoDays = 365;
        private readonly Label _text;
        private readonly LinkLabel _orderLink;
        private readonly Button _close;
        private readonly Timer _timer;

        public UGDemoBanner()
        {
            ContainerName = "UGDemoBanner";
            _text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            _orderLink = new LinkLabel { Dock = DockStyle.Right, AutoSize = true, TextAlign = ContentAlignment.MiddleRight };
            _orderLink.LinkClicked += OrderLinkClicked;
            _close = new Button { Dock = DockStyle.Right, Width = 24, Text = "x", FlatStyle = FlatStyle.Flat };
            _close.FlatAppearance.BorderSize = 0;
            _close.Click += (sender, e) => mPublisher.Notify(UGCommand.CloseDemoBanner, null);
            _timer = new Timer { Interval = 60000 };
            _timer.Tick += (sender, e) => UpdateText();
            Controls.Add(_text);
            Controls.Add(_orderLink);
            Controls.Add(_close);
        }

        public void InitializeBanner(UGController controller)
        {
            mPublisher = controller;
            _orderLink.Text = ProductManager.ReadResource("App/Strings/DemoBanner/OrderLink");
            UpdateText();
            _timer.Start();
        }

        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            base.Notification(command, obj, toElement);
            switch (command)
            {
                case UGCommand.StartDemoTimer:
                    if (Visible)
                    {
                        UpdateText();
                        _timer.Start();
                    }
                    break;
                case UGCommand.StopDemoTimer:
                    _timer.Stop();
                    break;
            }
        }

        private void UpdateText()
        {
            if (mPublisher == null)
            {
                return;
            }
            var daysLeft = (int)Math.Ceiling(DemoDays - (DateTime.Now - Program.SignDate).TotalDays);
            var key = mPublisher.DemoMode == DemoModes.Red ? "Expired" : "DaysLeft";
            _text.Text = string.Format(ProductManager.ReadResource("App/Strings/DemoBanner/" + key), ProductManager.ProductName, Math.Max(daysLeft, 0));
            BackColor = mPublisher.DemoMode == DemoModes.Red ? Color.MistyRose : mPublisher.DemoMode == DemoModes.Yellow ? Color.LemonChiffon : Color.Honeydew;
        }

        private void OrderLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(ProductManager.OrderUrl);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[UGDemoBanner]Cannot open the order page. " + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
