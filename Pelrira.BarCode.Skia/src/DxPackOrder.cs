namespace Pelrira.BarCode.Skia
{
    internal enum DxPackOrder
    {
        /// <summary>
        /// The hundreds digit groups the values by bits per pixel.
        /// </summary>
        DxPackCustom = 100,     // 1 BPP

        DxPack1bppK = 200,      // 1 BPP

        DxPack8bppK = 300,      // 8 BPP

        DxPack16bppRGB = 400,   // 16 BPP  

        DxPack16bppRGBX = 401,  // 16 BPP  

        DxPack16bppXRGB = 402,  // 16 BPP  

        DxPack16bppBGR = 403,  // 16 BPP  

        DxPack16bppBGRX = 404,  // 16 BPP  

        DxPack16bppXBGR = 405,  // 16 BPP  

        DxPack16bppYCbCr = 406, // 16 BPP  specific for JPEG

        DxPack24bppRGB = 500,   // 24 BPP

        DxPack24bppBGR = 501,   // 24 BPP

        DxPack24bppYCbCr = 502, // 24 BPP  specific for JPEG

        DxPack32bppRGBX = 600,  // 32 BPP

        DxPack32bppXRGB = 601,  // 32 BPP

        DxPack32bppBGRX = 602,  // 32 BPP

        DxPack32bppXBGR = 603,  // 32 BPP

        DxPack32bppCMYK = 604   // 32 BPP
    }
}
