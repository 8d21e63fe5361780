/*
 * Compresses byte arrays with gzip and wraps that for strings, which travel as Base64 text of
 * their gzip-compressed UTF-8 bytes. CompressString and DecompressString are inverses built on
 * Compress and Decompress. Both byte methods rethrow any failure as a plain Exception that carries
 * only the original message.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// 提供GZip算法数据压缩功能
/// </summary>
public class GZipUtil
{
    /// <summary>
    /// 压缩字节数组
    /// </summary>
    /// <param name="data">要压缩的数据</param>
    /// <returns>压缩后的数据</returns>
    public static byte[] Compress(byte[] data)
    {
        try
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so ms stays usable after zip.Close(). Close flushes the last gzip
            // block and trailer, so ms holds the complete stream only after that call.
            GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true);
            zip.Write(data, 0, data.Length);
            zip.Close();
            // Copies the whole stream from position 0 into an array sized to ms.Length.
            byte[] buffer = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(buffer, 0, buffer.Length);
            ms.Close();
            return buffer;
        }
        catch (System.Exception ex)
        {
            // Callers receive a plain System.Exception with the original message, not the original
            // exception type.
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// 解压字节数组
    /// </summary>
    /// <param name="data">要解压的数据</param>
    /// <returns>解压后的数据</returns>
    public static byte[] Decompress(byte[] data)
    {
        try
        {
            MemoryStream ms = new MemoryStream(data);
            GZipStream zip = new GZipStream(ms, CompressionMode.Decompress, true);
            MemoryStream msreader = new MemoryStream();
            // The decompressed size is not known in advance, so output is read in 4096-byte chunks
            // until Read returns 0.
            byte[] buffer = new byte[0x1000];
            while (true)
            {
                int reader = zip.Read(buffer, 0, buffer.Length);
                if (reader <= 0)
                {
                    break;
                }
                msreader.Write(buffer, 0, reader);
            }
            zip.Close();
            ms.Close();
            msreader.Position = 0;
            // ToArray returns the whole stream content whatever the Position is.
            buffer = msreader.ToArray();
            msreader.Close();
            return buffer;
        }
        catch (System.Exception ex)
        {
            throw new System.Exception(ex.Message);
        }
    }

    /// <summary>
    /// 压缩字符串，返回Base64编码结果
    /// </summary>
    /// <param name="str">要压缩的数据</param>
    /// <returns>压缩后的数据</returns>
    public static string CompressString(string str)
    {
        string compressString = "";
        // Example: "abc" becomes 3 UTF-8 bytes, then a gzip stream with its header and trailer,
        // then Base64. Short strings therefore come out longer than they went in.
        byte[] compressBeforeByte = Encoding.UTF8.GetBytes(str);
        byte[] compressAfterByte = GZipUtil.Compress(compressBeforeByte);
        compressString = Convert.ToBase64String(compressAfterByte);
        return compressString;
    }

    /// <summary>
	/// 解压缩一个 string 类型的字符串
	/// </summary>
	/// <param name="str">要解压缩的字符串</param>
	/// <returns>解压缩后的结果</returns>
	public static string DecompressString(string str)
    {
        string decompressString = "";
        // Invalid Base64 throws here directly, before Decompress. Errors raised inside Decompress
        // arrive as plain Exception.
        byte[] compressBeforeByte = Convert.FromBase64String(str);
        byte[] compressAfterByte = GZipUtil.Decompress(compressBeforeByte);
        decompressString = Encoding.UTF8.GetString(compressAfterByte);
        return decompressString.ToString();
    }
}
