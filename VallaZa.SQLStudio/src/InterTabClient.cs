/*
 * Dragablz tab client that puts each torn-off tab in a new TabHostWindow and keeps a window open
 * once its tabs are gone.
 */
using System.Windows;
using Dragablz;

namespace VallaZa.SQLStudio
{
	public class InterTabClient : IInterTabClient
	{
		public INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source)
		{
			var view = new TabHostWindow();
			return new NewTabHost<TabHostWindow>(view, view.TabablzControl);
		}

		public TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window)
		{
			// DoNothing leaves the emptied window open rather than closing it.
			return TabEmptiedResponse.DoNothing;
		}
	}
}
