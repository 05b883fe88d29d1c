namespace DriveMaker
{
    public partial class MainForm
    {
        private void ConnectProfile(SiteProfile profile)
        {
            // written with the store join
        }

        private void DisconnectProfile(SiteProfile profile)
        {
            // written with the store join
        }

        private void AutoConnect()
        {
            // written with the store join
        }

        private void DisconnectAll()
        {
            // written with the store join
        }

        private void RunSync(SiteProfile profile)
        {
            // written with the store join
        }
    }
}
