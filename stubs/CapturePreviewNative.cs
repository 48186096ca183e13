// Stand-in for the native camera preview sink MediaCapturePreview.CapturePreviewNative (a native
// Media Foundation custom sink that renders YUY2 preview frames into a D3DImage), which cannot be
// had here. Plain stand-in: it keeps the target and frame size and hands out a media extension
// that takes the sink properties; it renders no frames.
using System;
using System.Windows.Interop;
using Windows.Foundation.Collections;
using Windows.Media;

namespace MediaCapturePreview
{
    public sealed class CapturePreviewNative : IDisposable
    {
        public D3DImage Target { get; private set; }
        public uint Width { get; private set; }
        public uint Height { get; private set; }

        /// <summary>
        /// The sink handed to MediaCapture.StartPreviewToCustomSinkAsync.
        /// </summary>
        public IMediaExtension MediaSink { get; private set; }

        public CapturePreviewNative(D3DImage target, uint width, uint height)
        {
            Target = target;
            Width = width;
            Height = height;
            MediaSink = new PreviewSink();
        }

        public void Dispose()
        {
            MediaSink = null;
            Target = null;
        }

        sealed partial class PreviewSink : IMediaExtension
        {
            public IPropertySet Properties { get; private set; }

            public void SetProperties(IPropertySet configuration)
            {
                Properties = configuration;
            }
        }
    }
}
