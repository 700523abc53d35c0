/*
 * Encodes a string as a QR code and renders it straight to PNG bytes with QRCoder. The image size
 * grows with pixelsPerModule.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using QRCoder;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace MideMex.MidaLia.BusinessBase.QrCodes
{
    /// <summary>
    /// 二维码生成管理器，适用于微信扫一扫、支付宝扫一扫等场景
    /// </summary>
    public class QrCoreManager: DomainService
    {
        /// <summary>
        /// 生成二维码并返回字节数组
        /// </summary>
        /// <param name="content">二维码内容</param>
        /// <param name="pixelsPerModule">每个模块的像素数（控制二维码大小）</param>
        public byte[] GenerateQrCodeBytes(string content, int pixelsPerModule = 20)
        {
            // The generator is disposed after use. Q-level correction makes a denser symbol than L
            // or M for the same content. Example: a 25-module code at 20 pixels per module is 500
            // pixels wide, plus the quiet-zone border that the true argument asks for.
            using (var qrGenerator = new QRCodeGenerator())
            {
                // 使用Q级别纠错（25%）
                var qrCodeData = qrGenerator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q);

                // 使用QRCoder原生PNG渲染器（无依赖）
                var pngCode = new PngByteQRCode(qrCodeData);

                // 生成PNG字节数组（需指定模块大小和静区设置）
                return pngCode.GetGraphic(pixelsPerModule, true);
            }
        }
    }
}
