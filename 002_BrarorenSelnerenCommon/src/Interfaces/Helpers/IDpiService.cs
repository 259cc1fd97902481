using System;

namespace Braroren.Selneren.Common.Interfaces.Helpers
{
	/// <summary>
	/// Interface for the DpiService class.
	/// </summary>
	public interface IDpiService
	{
		/// <summary>
		/// Gets the current DPI scale.
		/// </summary>
		/// <returns>The current DPI scale.</returns>
		double? GetCurrentScale();

		/// <summary>
		/// Event raised when the DPI scale changes.
		/// </summary>
		event Action<double?> DpiChanged;
	}
}
