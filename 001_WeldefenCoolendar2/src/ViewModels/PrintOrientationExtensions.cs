/*
 * Maps a PrintOrientation value to the matching System.Printing PageOrientation and rejects any
 * other value.
 */
using System;
using System.Printing;

namespace Weldefen.Coolendar2.ViewModels
{
	public static class PrintOrientationExtensions
	{
		/// <summary>
		/// Converts the print orientation to the associated page orientation.
		/// </summary>
		public static PageOrientation ToPageOrientation(this PrintOrientation printOrientation)
		{
			switch (printOrientation)
			{
				case PrintOrientation.Portrait:
					return PageOrientation.Portrait;
				case PrintOrientation.Landscape:
					return PageOrientation.Landscape;
			}

			// Any value other than Portrait or Landscape, for example an undefined cast value,
			// ends up here.
			throw new ArgumentException(string.Format("The PrintOrientation '{0}' is not known.", printOrientation));
		}
	}
}
