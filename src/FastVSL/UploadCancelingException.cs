/*
 * Exception carrying a fixed message saying that an upload was canceled.
 */
using System;

using JetBrains.Annotations;

using UnityEngine;

namespace FastVSL
{
  public class UploadCancelingException : Exception
  {
    public UploadCancelingException() : base("Upload was canceled")
    {
    }
  }
}
