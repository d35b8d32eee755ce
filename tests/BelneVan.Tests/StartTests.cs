/*
 * Checks the main window title, that Start opens the connection page with recent addresses, and
 * how the recent-address list orders, deduplicates and stores them in the registry.
 */
using System.Windows.Forms;
using Xunit;

namespace BelneVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsNameAndVersion()
        {
            Assert.Equal("CTRL Burn v1.00", new Main().Text);
        }

        [Fact]
        public void StartOpensConnectionPageWithRecentAddresses()
        {
            ClsIPAddressFIFO fifo = new ClsIPAddressFIFO();
            fifo.LoadFromRegistry();
            fifo.AddAddress("127.0.0.5");
            // The address is stored so the new window loads it from the registry.
            fifo.StoreToRegistry();

            Window window = new Window();
            window.Click(window.Find("bt_ethernet"));

            Assert.Equal("Connection values", window.Pages.SelectedTab.Text);
            ComboBox addresses = (ComboBox)window.Page(0).Controls.Find("cbIP", false)[0];
            // The newest address comes first.
            Assert.Equal("127.0.0.5", addresses.Items[0]);
        }
    }

    public class RecentAddressTests
    {
        [Fact]
        public void RepeatedAddressMovesToFront()
        {
            ClsIPAddressFIFO fifo = new ClsIPAddressFIFO();
            fifo.AddAddress("10.0.0.1");
            fifo.AddAddress("10.0.0.2");
            // A repeated address is not added again; it moves to index 0.
            fifo.AddAddress("10.0.0.1");

            Assert.Equal(2, fifo.Count);
            Assert.Equal("10.0.0.1", fifo.GetAddressOnIndex(0));
            Assert.Equal("10.0.0.2", fifo.GetAddressOnIndex(1));
        }

        [Fact]
        public void RegistryKeepsTheTenNewest()
        {
            ClsIPAddressFIFO fifo = new ClsIPAddressFIFO();
            // Adds eleven addresses, one more than the registry keeps.
            for (int i = 1; i <= 11; i++)
                fifo.AddAddress("10.0.1." + i);
            fifo.StoreToRegistry();

            ClsIPAddressFIFO loaded = new ClsIPAddressFIFO();
            loaded.LoadFromRegistry();

            Assert.Equal(10, loaded.Count);
            Assert.Equal("10.0.1.11", loaded.GetAddressOnIndex(0));
            Assert.Equal("10.0.1.2", loaded.GetAddressOnIndex(9));
        }
    }
}
