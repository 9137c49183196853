/*
 * ListView subclass that exists to switch on its protected DoubleBuffered property.
 */
using System.Windows.Forms;

namespace TORDEREL {
	public class ListVieA  :  ListView
	{
		public ListVieA() : base() 
		{
			DoubleBuffered  = true;
		}
	}
}
