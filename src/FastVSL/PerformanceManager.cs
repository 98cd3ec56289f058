using System;

namespace FastVSL {
	public static class PerformanceManager {
		#region Constants

		/// <summary>
		/// The default max framerate.
		/// </summary>
		private const int _FRAME_LIMIT = 30;

		/// <summary>
		/// Unlocked max framerate value (-1 means unlimited).
		/// </summary>
		private const int _UNLOCKED_FRAME_LIMIT_VALUE = -1;

		#endregion


		#region Private Fields

		/// <summary>
		/// Lock count, the cap should be uncapped.
		/// </summary>
		private static int _lockCount;

		#endregion


		#region Private Methods

		private static void AddLock() {
			// Only the first lock lifts the cap; later locks just count.
			if (_lockCount == 0) {
				UnityEngine.Application.targetFrameRate = _UNLOCKED_FRAME_LIMIT_VALUE;
			}

			_lockCount++;
		}

		private static void RemoveLock() {
			_lockCount--;

			// The cap returns only when the last active lock is released.
			if (_lockCount == 0) {
				UnityEngine.Application.targetFrameRate = _FRAME_LIMIT;
			}
		}

		#endregion


		#region Public Methods

		public static void Initialize() {
			UnityEngine.Application.targetFrameRate = _FRAME_LIMIT;
		}

		/// <summary>
		/// Creates a new uncapped fps lock. End the loop using Dispose().
		/// </summary>
		public static IDisposable CreateIdleLock() {
			// The constructor adds the lock, so the cap is lifted before this returns.
			return new IdleLock();
		}

		#endregion


		#region Lock

		private class IdleLock : IDisposable {
			public IdleLock() {
				AddLock();
			}

			private void ReleaseUnmanagedResources() {
				RemoveLock();
			}

			public void Dispose() {
				ReleaseUnmanagedResources();
				// Without this, the finalizer would call RemoveLock a second time after Dispose.
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// A lock never disposed still releases once collected, so the cap returns
			/// eventually rather than staying lifted forever. The release runs on the main thread,
			/// as the engine API and the count need.
			/// </summary>
			~IdleLock() {
				Utils.TaskUtil.RunSafeInMainThread(ReleaseUnmanagedResources);
			}
		}

		#endregion
	}
}
