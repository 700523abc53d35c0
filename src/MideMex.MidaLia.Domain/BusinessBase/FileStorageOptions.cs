/*
 * Settings object for a storage root, allowed extensions and size limit.
 */
namespace MideMex.MidaLia.BusinessBase;

public class FileStorageOptions
{
    public string BasePath { get; set; }

    public string AllowedExtensions { get; set; }

    public long MaxFileSize { get; set; }
}
