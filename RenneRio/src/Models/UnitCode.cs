/*
 * Holds an integer key paired with a string value for a unit.
 */
namespace RenneRio.Models
{
	public class UnitCode
	{
		public int keyOfUnit { get; set; }
		public string valueOfUnit { get; set; }
	}
}
