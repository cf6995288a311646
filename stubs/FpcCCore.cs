// Stand-in for FpcCCore, the sensor's imaging core: the bitmap type, a lock that pins its pixels, and the product types.
using System;
using System.Runtime.InteropServices;
using FpcCCore.Imaging.Interface;

namespace FpcCCore
{
    public enum fpc_product_type_t
    {
        FPC_PRODUCT_TYPE_192X192
    }
}

namespace FpcCCore.Imaging.Interface
{
    public interface IFpcBitmap
    {
        int Width { get; }
        int Height { get; }
        byte[] Pixels { get; }
    }
}

namespace FpcCCore.Imaging
{
    public class FpcBitmap : IFpcBitmap
    {
        public FpcBitmap(int width, int height, byte[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }
        public int Height { get; }
        public byte[] Pixels { get; }
    }

    public struct fpc_image_t
    {
        public IntPtr buffer;
    }

    public class FpcImageLock : IDisposable
    {
        private GCHandle _handle;

        public FpcImageLock(IFpcBitmap bitmap)
        {
            _handle = GCHandle.Alloc(bitmap.Pixels, GCHandleType.Pinned);
            FpcImage = new fpc_image_t { buffer = _handle.AddrOfPinnedObject() };
        }

        public fpc_image_t FpcImage { get; }

        public void Dispose()
        {
            _handle.Free();
        }
    }
}
