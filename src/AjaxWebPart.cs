using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace AjaxWebPart
{
    [Guid("733ee261-6e34-49cf-ae29-e8aeb4df4563")]
    public class AjaxWebPart : WebPart
    {
        public AjaxWebPart()
        {
            // Determines whether visitors can export the WebPart properties.
            this.ExportMode = WebPartExportMode.All;

        }

        /// Label for the first number textbox
        Label firstNumberLabel;

        /// Label for the 2nd number textbox
        Label secondNumberLabel;

        /// Label for displaying result
        Label resultLabel;

        /// Textbox for the 1st number
        TextBox firstNumberTextBox;

        /// Textbox for the 2nd number
        TextBox secondNumberTextBox;

        /// UpdatePanel used for performing partial postbacks
        protected System.Web.UI.UpdatePanel updatePanel;

        /// UpdateProgress for the user feedback while partial postback is performed.
        protected System.Web.UI.UpdateProgress updateProgress;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The form fixups are applied before the panel is built, so they are in place on the
            // first render as well as on postbacks.
            EnsureUpdatePanelFixups();

            //Instantiate the updatepanel
            this.updatePanel = new System.Web.UI.UpdatePanel();
            this.updateProgress = new System.Web.UI.UpdateProgress();

            //Assign it an ID
            this.updatePanel.ID = "_UpdatePanel";
            this.updateProgress.ID = "_UpdateProgress";
            //Set the ProgressTemplate
            string templateHtml = "<div><img alt=\"Loading...\" src=\"/_layouts/images/loader.gif\"/>Loading...</div>";
            this.updateProgress.ProgressTemplate = new ProgressTemplate(templateHtml);
            this.updateProgress.AssociatedUpdatePanelID = updatePanel.ID;

            // Conditional mode refreshes this panel only when a postback comes from inside it,
            // here the Calculate button, and not on every asynchronous postback on the page.
            this.updatePanel.UpdateMode = System.Web.UI.UpdatePanelUpdateMode.Conditional;
            //Add it to the controls collection
            this.Controls.Add(updatePanel);

            //Instantiate the rest of the controls
            this.firstNumberLabel = new Label();
            this.secondNumberLabel = new Label();
            this.resultLabel = new Label();

            //Assign their text
            this.firstNumberLabel.Text = "Enter 1st Number: ";
            this.secondNumberLabel.Text = "Enter 2nd Number: ";

            //Create the text boxes
            this.firstNumberTextBox = new TextBox();
            this.firstNumberTextBox.ID = "TextBox1";
            this.secondNumberTextBox = new TextBox();
            this.secondNumberTextBox.ID = "TextBox2";

            //Add the control as a child of the UpdatePanel control.
            this.updatePanel.ContentTemplateContainer.Controls.Add(firstNumberLabel);
            this.updatePanel.ContentTemplateContainer.Controls.Add(firstNumberTextBox);
            this.updatePanel.ContentTemplateContainer.Controls.Add(new LiteralControl("<br />"));

            this.updatePanel.ContentTemplateContainer.Controls.Add(secondNumberLabel);
            this.updatePanel.ContentTemplateContainer.Controls.Add(secondNumberTextBox);
            this.updatePanel.ContentTemplateContainer.Controls.Add(new LiteralControl("<br /><br />"));

            Button button = new Button();
            button.Text = "Calculate";
            button.Click += new EventHandler(HandleButtonClick);
            this.updatePanel.ContentTemplateContainer.Controls.Add(button);

            this.updatePanel.ContentTemplateContainer.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));

            this.updatePanel.ContentTemplateContainer.Controls.Add(resultLabel);
            this.updatePanel.ContentTemplateContainer.Controls.Add(updateProgress);
        }

        private void HandleButtonClick(object sender, EventArgs eventArgs)
        {
            //Sleep for a while to get a chance to see the progress bar
            Thread.Sleep(1000);
            // Int32.Parse throws on empty, non-numeric or out-of-range input; the sum is taken as Int64.
            resultLabel.Text = Convert.ToString((long)Int32.Parse(firstNumberTextBox.Text) + Int32.Parse(secondNumberTextBox.Text));
        }

        private void EnsureUpdatePanelFixups()
        {
            if (this.Page.Form != null)
            {
                string onsubmitAttribute =
                            this.Page.Form.Attributes["onsubmit"];
                // Only this exact handler is rewritten. Dropping its "return" lets the wrapper
                // still run without its result cancelling the submit that the asynchronous
                // postback needs. Any other onsubmit value is left untouched.
                if ((onsubmitAttribute != null) && (onsubmitAttribute == "return _spFormOnSubmitWrapper();"))
                {
                    this.Page.Form.Attributes["onsubmit"] = "_spFormOnSubmitWrapper();";
                }
            }
            // Runs on every request that builds the child controls, so the page keeps its original
            // form action and the portal's submit wrapper stays suppressed for later partial
            // postbacks. The fixed key registers the script once per page even if several of these
            // parts are present.
            ScriptManager.RegisterStartupScript(this, typeof(AjaxWebPart), "UpdatePanelFixup", "_spOriginalFormAction = document.forms[0].action; _spSuppressFormOnSubmitWrapper=true;", true);
        }
    }

    /// <summary>
    /// Supplies a fixed block of markup as the content of the UpdateProgress control.
    /// </summary>
    public class ProgressTemplate : ITemplate
    {

        /// The template used for the progress display
        private string template;

        /// The template is in the constructor
        public ProgressTemplate(string temp)
        {
            template = temp;
        }

        /// Adds the literal(template) within the controls of updateProgrees control
        public void InstantiateIn(Control container)
        {
            // The markup is emitted as-is, without encoding, so the string passed to the
            // constructor must be valid HTML.
            container.Controls.Add(new LiteralControl(template));

        }
    }
}
