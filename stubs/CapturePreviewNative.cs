// Stand-in for the native camera preview sink MediaCapturePreview.CapturePreviewNative (a native
// Media Foundation custom sink that renders YUY2 preview frames into a D3DImage), which cannot be
// had here. Plain stand-in: it hands out a media extension that accepts the sink properties and
// renders no frames.
using System;
using System.Windows.Interop;
using Windows.Foundation.Collections;
using Windows.Media;

namespace MediaCapturePreview
{
    public sealed class CapturePreviewNative : IDisposable
    {
        /// <summary>
        /// The sink handed to MediaCapture.StartPreviewToCustomSinkAsync.
        /// </summary>
        public IMediaExtension MediaSink { get; } = new PreviewSink();

        public CapturePreviewNative(D3DImage target, uint width, uint height)
        {
        }

        public void Dispose()
        {
        }

        sealed partial class PreviewSink : IMediaExtension
        {
            public void SetProperties(IPropertySet configuration)
            {
            }
        }
    }
}
