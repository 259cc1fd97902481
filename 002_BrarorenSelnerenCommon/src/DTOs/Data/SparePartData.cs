namespace Braroren.Selneren.Common.DTOs.Data
{
	/// <summary>
	/// Represents a spare part.
	/// </summary>
	public class SparePartData
	{
		/// <summary>
		/// Gets or sets the name of the spare part.
		/// </summary>
		public string Name { get; set; }
		
		/// <summary>
		/// Gets or sets the reference of the product associated with the spare part.
		/// </summary>
		public string ProductReference { get; set; }
		
		/// <summary>
		/// Gets or sets the family of the spare part.
		/// </summary>
		public string Family { get; set; }
				
		/// <summary>
		/// Gets or sets the frame of the spare part.
		/// </summary>
		public string Frame { get; set; }
	}
}
