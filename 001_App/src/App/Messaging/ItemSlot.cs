/*
 * Holds one public integer Index; the constructor leaves it at zero.
 */
namespace App.Messaging
{
	internal class ItemSlot
	{
		public int	Index;

		public ItemSlot()
		{
		}
	}
}
