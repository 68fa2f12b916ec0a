/*
 * Builds diagnostic names that do not throw on null. A region prints as its parent's qualified
 * name plus its index, for example A[1], or as "orphan region" when it has no parent.
 */
using bbHsmFramework;

namespace bbHsmFrameworkInternals {
	public class Safe {
		public static string Name(IState state) {
			if (state == null)
				return "null state";
			return state.QualifiedName;
		}

		public static string Name(Region region) {
			if (region == null) {
				return "null region";
			}
			if (region.ParentState == null) {
				return "orphan region";
			}
			return string.Format("{0}[{1}]", region.ParentState.QualifiedName, region.RegionIndex);
		}
	}
}
