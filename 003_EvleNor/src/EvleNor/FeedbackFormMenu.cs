namespace EvleNor
{
    /// <summary>
    /// Modal menu around the bug report / feedback form: opening it opens the form (with a
    /// screenshot), and the form closes the menu once the report is submitted.
    /// </summary>
    public class FeedbackFormMenu : Menu
    {
        public MyEasyFeedbackForm feedbackForm;

        public override void open(bool playSound = true)
        {
            base.open(playSound);
            if (isOpen)
            {
                feedbackForm.requesting = this;
                feedbackForm.Show();
            }
        }

        public override void close(bool playSound = true, bool immediately = false)
        {
            if (isOpen && feedbackForm.Form.gameObject.activeSelf)
                feedbackForm.Hide();
            base.close(playSound, immediately);
        }
    }
}
