/*
 * A TextBlock whose ToString returns its displayed Text.
 */
using System.Windows.Controls;

namespace VallaZa.SQLStudio
{
	public class HeaderTextBlock : TextBlock
	{
		public override string ToString()
		{
			return this.Text;
		}
	}
}
