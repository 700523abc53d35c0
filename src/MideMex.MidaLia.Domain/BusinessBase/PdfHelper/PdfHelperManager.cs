/*
 * Converts an Excel workbook file to PDF with Spire.Xls. It loads the workbook from excelPath,
 * scales each sheet to fit one page, and saves the result as PDF at outputPath.
 */
using System;
using Spire.Xls;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace MideMex.MidaLia.BusinessBase.PdfHelper
{
    public class PdfHelperManager: DomainService
    {
        public  void GeneratePdf(string excelPath, string outputPath)
        {
           var workbook = new Workbook();

            workbook.LoadFromFile(excelPath);
        
            // 转换设置
            workbook.ConverterSetting.SheetFitToPage = true;
        
            try 
            {
                workbook.SaveToFile(outputPath, Spire.Xls.FileFormat.PDF);
            }
            catch (Exception ex) 
            {
                throw;
            }
        }
    }
}
