/*
 * Decides whether a slide may be pinned or unpinned. Outside kinetic mode any slide may be pinned
 * and any slide but order 0 unpinned; in kinetic mode both are limited by the last installed
 * slide's order.
 */
using FastVSL.Presentations;

using JetBrains.Annotations;

using System.Linq;

namespace FastVSL.UI.Slides {
	public static class SlideDataPinExtension {
		public static bool CanPin(this SlideData data) {
			if (Presentation.Current.IsKineticModeEnabled == false) {
				return true;
			}

			// Allows slides up to one past the last installed order.
			return data.Order <= SlidesManager.Instance.Collection.InstalledData.Last().Order + 1;
		}

		public static bool CanUnpin(this SlideData data) {
			var order = data.Order;
			if (order == 0) {
				return false;
			}

			if (Presentation.Current.IsKineticModeEnabled == false) {
				return true;
			}

			var lastOrder = SlidesManager.Instance.Collection.InstalledData.Last().Order;
			return (order == lastOrder) || (order == (lastOrder + 1));
		}
	}
}
