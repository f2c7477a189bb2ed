/*
 * Loads the sample's panel definitions as XML and passes the first event element that has a popup
 * child to PanelReader.ReadPopUp, with an empty function list. It then checks that GetItem finds
 * each popup item by its name and returns that item's caption.
 */
using System.IO;
using System.Xml;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using Xunit;

namespace MiriRex.Tests
{
    // MvInterface.dll: the popup of the sample's tasks grid, read as the panel reader reads it.
    public class MvInterfaceTests
    {
        [Fact]
        public void PopUp_GetItem_FindsAnItemByItsName()
        {
            XmlDocument panels = new XmlDocument();
            panels.Load(Path.Combine(Sample.CoreDir, "InventorIX", "Config", "paneldef.xml"));
            EventList events = new EventList();
            PopUp popup = PanelReader.ReadPopUp(panels.SelectSingleNode("//event[popup]"), new FunctionList(), ref events);

            Assert.Equal("Delete", popup.GetItem("popup_delete").Caption);
            Assert.Equal("Edit", popup.GetItem("popup_edit").Caption);
        }
    }
}
