namespace ActiveProtect.View.Views
{
    /// <summary>
    /// The protocol page: the files of the scan database.
    /// </summary>
    public partial class Protocol
    {
        public Protocol()
        {
            InitializeComponent();
        }
    }
}
