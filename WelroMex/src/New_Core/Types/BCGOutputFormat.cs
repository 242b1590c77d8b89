namespace WelroMex.New_Core.Types
{
    public enum BCGOutputFormat
    {
        /// <summary>
        /// Data will be sent to a Web Page using a forward submission
        /// </summary>
        WebPage,
        /// <summary>
        /// WebPage has value 0 and is the default, while PDF has value 1.
        /// </summary>
        PDF
    }
}
