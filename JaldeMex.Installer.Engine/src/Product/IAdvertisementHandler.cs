using System.Collections.Generic;

namespace JaldeMex.Installer.Engine.Product
{
    /// <summary>
    /// Handle the advertisement download and copy.
    /// </summary>
    public interface IAdvertisementHandler
    {
        /// <summary>
        /// Downloads the advertisement - html and the associated image from the source.
        /// </summary>
        /// <param name="advertisementHtml">The advertisement html.</param>
        /// <param name="advertisementImage">The advertisement image.</param>
        /// <param name="productId">The product label.</param>
        /// <param name="downloadPath">The installation file path where the advertisement images get downloaded.</param>
        bool DownloadAdvertisement(string advertisementHtml, List<string> advertisementImage, string productId, string downloadPath);

        /// <summary>
        /// Copies the advertisement- html and the associated image from the source.
        /// </summary>
        /// <param name="advertisementHtml"> The advertisement name.</param>
        /// <param name="advertisementImage"> The advertisement image.</param>
        /// <param name="productId">The product label.</param>
        /// <param name="source">The installation file path where the advertisement images exists.</param>
        /// <param name="destinationPath">The destination path where advertisement images get copied.</param>
        bool CopyAdvertisement(string advertisementHtml, List<string> advertisementImage, string productId, string source, string destinationPath);

        /// <summary>
        /// Gets the data path for advertisement images
        /// </summary>
        string GetAdvertisementDataPath(string productId);

        /// <summary>
        /// Gets version specific data path for advertisement images
        /// </summary>
        string GetAdvertisementVersionSpecificDataPath(string productId, string advertisementHtml);
    }
}
