using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace BelneVan.Classes
{
    /// <summary>
    /// Base wizard page. Each page creates its own Previous, Next and Finish buttons. The Navigate
    /// properties return a button only if it was enabled at construction, otherwise null.
    /// </summary>
    public class WizardTab : TabPage, IWizardDialog
    {
        protected const int GUI_LEFT_ALIGNMENT = 150;

        protected Button previousButton;
        protected Button nextButton;
        protected Button finishButton;

        protected Label lbTitle;

        string title;

        bool previous = false;
        bool next = false;
        bool finish = false;

        /// <summary>
        /// This class constructor sets up common properties, besides title for every instance of WizardTab class
        /// </summary>
        /// <param name="title">Tab's title.</param>
        /// <param name="previous">Enables 'Previous' button. Usually false for 1st tab.</param>
        /// <param name="next">Enables 'Next' button. Usually false for last tab.</param>
        /// <param name="finish">Enables 'Finish' button. Usually only one tab has this button enabled, other are disabled.</param>
        public WizardTab(string title, bool previous, bool next, bool finish)
        {
            this.previous = previous;
            this.next = next;
            this.finish = finish;

            this.title = title;

            // The flags and title must be set first, because InitializeComponent reads them for
            // the tab text and the buttons' Enabled states.
            InitializeComponent();
        }

        #region IWizardDialog Members

        public System.Windows.Forms.Control NavigatePrevious
        {
            get
            {
                return previous ? previousButton : null;
            }
        }

        public System.Windows.Forms.Control NavigateNext
        {
            get
            {
                return next ? nextButton : null;
            }
        }

        public System.Windows.Forms.Control NavigateFinish
        {
            get
            {
                return finish ? finishButton : null;
            }
        }

        #endregion

        /// <summary>
        /// The buttons are shifted 60 px down from their default spot, and Previous also moves 40
        /// px left. Next and Finish sit right of the button before them. Subclass
        /// InitializeComponent runs after this, so pages can relabel the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            //setting tab's properties
            this.Text = title;
            
            //new instance buttons
            previousButton = new Button();
            nextButton = new Button();
            finishButton = new Button();

            //seting buttons properties
            previousButton.Text = "Previous";
            previousButton.Enabled = previous;
            previousButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            previousButton.Top += 60;
            previousButton.Left -= 40;
            previousButton.UseVisualStyleBackColor = true;

            nextButton.Text = "Next";
            nextButton.Enabled = next;
            nextButton.Left = previousButton.Right;
            nextButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            nextButton.Top += 60;
            nextButton.UseVisualStyleBackColor = true;

            finishButton.Text = "Finish";
            finishButton.Enabled = finish;
            finishButton.Left = nextButton.Right;
            finishButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            finishButton.Top += 60;
            finishButton.UseVisualStyleBackColor = true;

            //new label and seting title label's properties
            lbTitle = new Label();
            lbTitle.Text = title;

            //adding buttons to UI
            this.Controls.AddRange(new Control[] { previousButton, nextButton, finishButton });

            //setting background color
            this.BackColor = Color.White;
        }

        /// <summary>
        /// Returns value of the control. Function is overridden in subclasses.
        /// </summary>
        /// <param name="name">Control's name.</param>
        /// <returns>Value of the requested control.</returns>
        public virtual object GetValue(string name)
        {
            // Base pages expose no values; pages with input controls override this.
            return null;
        }

        /// <summary>
        /// Sets values to all controls in UI. Function is overridden in subclasses.
        /// </summary>
        /// <param name="al">ArrayList of text which will be used to initiate other controls.</param>
        public virtual void SetValues(ArrayList al)
        {
        }
    }
}
