/*
 * Makes WebP thumbnails from image files on disk. GenerateThumbnail loads the source and asks
 * CalculateProportionalSize for a size that fits inside a maxSize square without enlarging. It
 * then resizes the image in place and saves it with an explicit WebP encoder. The size helper is
 * pure arithmetic and keeps no state.
 */
using System;
using System.IO;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace MideMex.MidaLia.BusinessBase.ImageHelper
{
    public class GeneratorManager: DomainService
    {

        /// <summary>
        /// 生成等比例缩略图
        /// </summary>
        /// <param name="sourcePath">源图片路径</param>
        /// <param name="outputPath">输出路径（需包含文件名）</param>
        /// <param name="maxSize">最大边长（像素）</param>
        /// <param name="quality">输出质量（1-100）</param>
        /// <exception cref="FileNotFoundException"></exception>
        public void GenerateThumbnail(string sourcePath, string outputPath, int maxSize, int quality = 80)
        {
            // Checked up front so a missing source raises FileNotFoundException carrying the
            // source path.
            if (!File.Exists(sourcePath))
                throw new FileNotFoundException("源文件不存在", sourcePath);

            // The using block releases the decoded image and its pixel buffers once the thumbnail
            // is saved.
            using (var image = Image.Load(sourcePath))
            {
                // 计算等比例尺寸
                var (width, height) = CalculateProportionalSize(
                    image.Width, 
                    image.Height, 
                    maxSize
                );

                // 调整尺寸
                image.Mutate(x => x.Resize(width, height));
                // Output is WebP whatever extension outputPath has, because the encoder is passed
                // explicitly; quality is handed through as given.
                var encoder = new WebpEncoder()
                {
                    Quality = quality, // 质量参数（1-100）
                    Method = WebpEncodingMethod.Level4, // 压缩等级（0-6）
                };
                // 保存文件（使用WebP编码）
                image.Save(outputPath, encoder);
            }
        }

        /// <summary>
        /// 计算等比例尺寸（核心算法）
        /// </summary>
        /// <param name="origWidth"></param>
        /// <param name="origHeight"></param>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        private (int Width, int Height) CalculateProportionalSize(
            int origWidth, 
            int origHeight, 
            int maxSize)
        {
            // 计算缩放比例（保证宽高都不超过maxSize）
            double ratio = Math.Min(1, Math.Min(
                (double)maxSize / origWidth, 
                (double)maxSize / origHeight
            ));
            
            // Example: 4000x3000 with maxSize 800 gives ratio min(1, 0.2, 0.2667) = 0.2, so
            // 800x600. A 500x300 image gives ratio 1 and keeps its size, because the outer
            // Math.Min with 1 stops upscaling.
            return (
                Width: (int)Math.Round(origWidth * ratio),
                Height: (int)Math.Round(origHeight * ratio)
            );
        }

    }
}
