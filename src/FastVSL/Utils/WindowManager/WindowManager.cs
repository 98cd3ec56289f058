/*
 * Keeps a stack of open UiWindows and, each frame, sends Escape, Space or Return key-up events to
 * the topmost live window only. The manager's GameObject is active only while the stack holds
 * windows, so Update stops when nothing is open.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FastVSL.Utils.WindowManager
{
	public class WindowManager : MonoBehaviour
	{
		/// <summary>
		/// Returns the cached instance, otherwise one found in the scene, otherwise a new inactive
		/// object that survives scene loads. It starts inactive so that Update does not run until a
		/// window registers.
		/// </summary>
		public static WindowManager Singleton
		{
			get
			{
				if (_singletonInstance != null)
				{
					return _singletonInstance;
				}

				_singletonInstance = FindObjectOfType<WindowManager>();
				if (_singletonInstance != null)
				{
					return _singletonInstance;
				}

				GameObject singleton = new GameObject("SingletonWindowManager");
				singleton.SetActive(false);
				_singletonInstance = singleton.AddComponent<WindowManager>();
				DontDestroyOnLoad(singleton);
				return _singletonInstance;
			}
		}

		private static WindowManager _singletonInstance;

		private readonly Stack<UiWindow> _windowsStack = new Stack<UiWindow>();

		public void RegisterWindow(UiWindow window)
		{
			// Activates the manager so that Update starts polling keys for the new top window.
			gameObject.SetActive(true);
			_windowsStack.Push(window);
		}

		public void UnRegisterWindow(UiWindow window)
		{
			if (!_windowsStack.Contains(window))
			{
				return;
			}

			// If the window is not on top, the top is popped, the removal recurses, and the popped
			// window is pushed back. For example, removing B from A,B,C (top C) leaves A,C.
			UiWindow poppedWindow = _windowsStack.Pop();
			if (poppedWindow != window)
			{
				UnRegisterWindow(window);
				RegisterWindow(poppedWindow);
				return;
			}

			if (_windowsStack.Count == 0)
			{
				gameObject.SetActive(false);
			}
		}

		private void Update()
		{
			var window = LastWindow();
			if (window == null)
			{
				return;
			}

			// Only one key is handled per frame, checked in the order Escape, Space, Return.
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				window.OnEscKeyCode();
			}
			else if (Input.GetKeyUp(KeyCode.Space))
			{
				window.OnSpaceKeyCode();
			}
			else if (Input.GetKeyUp(KeyCode.Return))
			{
				window.OnReturnKeyCode();
			}
		}

		private UiWindow LastWindow()
		{
			if (_windowsStack.Count == 0)
			{
				return null;
			}

			var window = _windowsStack.Peek();
			// Destroyed windows compare equal to null in Unity and are dropped from the top; once
			// the stack is empty, the manager deactivates.
			while (window == null)
			{
				_windowsStack.Pop();

				if (_windowsStack.Count == 0)
				{
					gameObject.SetActive(false);
					return null;
				}

				window = _windowsStack.Peek();
			}

			return window;
		}
	}
}
