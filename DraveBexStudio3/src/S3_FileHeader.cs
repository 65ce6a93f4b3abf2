/*
 * Holds the fixed header of the studio file format: an id string, three version numbers and
 * thirteen 64-bit section lengths. Writing uses two calls: WriteFileHeaderInit writes the id plus
 * zero padding, and WriteFileHeader writes four lengths and nine zeros after SeekOffset(16), then
 * the versions after SeekOffset(1000). ReadFileHeader reads the same slots back. CalcFileSize and
 * the Point methods add section lengths to headerSize to find where sections end or start.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;
namespace DraveBex.Studio3
{
    public class S3_FileHeader
    {
        public long length_of_studio_section;
        public long length_of_tiles;
        public long length_of_thumb;
        public long length_of_raw_thumb;
        public long length_of_plot_data;
        public long length_of_full_gpgl;
        public long length_of_cut_data_only_gpgl;
        public long length_of_sub_files;
        public long length_of_resources;
        public long length_of_condition_section;
        public long length_of_new_condition_section_filtered;
        public long length_of_new_condition_section;
        public long length_of_SPF_section;

        /// <summary>
        /// headerId has 13 characters; changing it moves the position PointToStudio5Section seeks
        /// to, but WriteFileHeaderInit shrinks its padding to match.
        /// </summary>
        public string headerId = "silhouette05;";
        public long ver1 = 400050152;
        public long ver2 = 300000000;
        public long ver3 = 300000000;
        public S3_FileHeader() { }

        public long CalcFileSize()
        {
            // Header plus studio section plus tiles; e.g. studio 5000 and tiles 2000 give 1024 +
            // 5000 + 2000 = 8024. No other length field is added.
            return S3_FileHeader.headerSize + length_of_studio_section + length_of_tiles;
        }
        public void PointToTiledPictures(System.IO.Stream reader)
        {
            // The tiled pictures follow the studio section, so their offset is headerSize +
            // length_of_studio_section.
            reader.SeekOffset(S3_FileHeader.headerSize + length_of_studio_section);
        }

        public void PointToStudio5Section(System.IO.Stream reader)
        {
            // With the default headerId this is 1024 + 13 = 1037.
            reader.SeekOffset(S3_FileHeader.headerSize + headerId.Length);
        }


        public async Task ReadFileHeader(System.IO.Stream reader)
        {
            // Versions are read before the lengths though WriteFileHeader writes them after; each
            // group is reached by its own SeekOffset, so only the order inside each group must
            // match.
            reader.SeekOffset(1000);
            ver1 = await reader.ReadInt64();
            ver2 = await reader.ReadInt64();
            ver3 = await reader.ReadInt64();
            reader.SeekOffset(16);
            // Thirteen lengths in a fixed order that WriteFileHeader must keep.
            length_of_studio_section = await reader.ReadInt64();
            length_of_tiles = await reader.ReadInt64();
            length_of_thumb = await reader.ReadInt64();
            length_of_raw_thumb = await reader.ReadInt64();
            length_of_plot_data = await reader.ReadInt64();
            length_of_full_gpgl = await reader.ReadInt64();
            length_of_cut_data_only_gpgl = await reader.ReadInt64();
            length_of_sub_files = await reader.ReadInt64();
            length_of_resources = await reader.ReadInt64();
            length_of_condition_section = await reader.ReadInt64();
            length_of_new_condition_section_filtered = await reader.ReadInt64();
            length_of_new_condition_section = await reader.ReadInt64();
            length_of_SPF_section = await reader.ReadInt64();

            S3_Debug.Property("Studio version", ver1.ToString() + "." + ver2.ToString() + "." + ver3.ToString());
            S3_Debug.Property("length_of_studio_section", length_of_studio_section.ToString());
            S3_Debug.Property("length_of_tiles", length_of_tiles.ToString());
            S3_Debug.Property("length_of_thumb", length_of_thumb.ToString());
            S3_Debug.Property("length_of_raw_thumb", length_of_raw_thumb.ToString());
            S3_Debug.Property("length_of_plot_data", length_of_plot_data.ToString());
            S3_Debug.Property("length_of_full_gpgl", length_of_full_gpgl.ToString());
            S3_Debug.Property("length_of_cut_data_only_gpgl", length_of_cut_data_only_gpgl.ToString());
            S3_Debug.Property("length_of_sub_files", length_of_sub_files.ToString());
            S3_Debug.Property("length_of_resources", length_of_resources.ToString());
            S3_Debug.Property("length_of_condition_section", length_of_condition_section.ToString());
            S3_Debug.Property("length_of_new_condition_section_filtered", length_of_new_condition_section_filtered.ToString());
            S3_Debug.Property("length_of_new_condition_section", length_of_new_condition_section.ToString());
            S3_Debug.Property("length_of_SPF_section", length_of_SPF_section.ToString());
        }

        public const int headerSize = 1024;
        public const int footer_size = 13;
        public async Task<long> WriteFileHeaderInit(System.IO.Stream writer)
        {
            long startpos = writer.Position;
            await writer.WriteString(headerId);
            // Padding of headerSize - headerId.Length bytes, 1024 - 13 = 1011 zeros, so that,
            // counting one byte per id character, id and padding span headerSize bytes.
            byte[] b = new byte[S3_FileHeader.headerSize - headerId.Length];
            await writer.WriteBytesAsync(b);
            return startpos;
        }

        public async Task WriteFileHeader(System.IO.Stream writer)
        {
            // Only the first four lengths come from fields; the next nine slots are written as 0,
            // so values ReadFileHeader put in those fields are not carried over.
            writer.SeekOffset(16);
            await writer.WriteLong(length_of_studio_section);
            await writer.WriteLong(length_of_tiles);
            await writer.WriteLong(length_of_thumb);
            await writer.WriteLong(length_of_raw_thumb);
            await writer.WriteLong(0);
            await writer.WriteLong(0);
            await writer.WriteLong(0);
            await writer.WriteLong(0); ;
            await writer.WriteLong(0);
            await writer.WriteLong(0); ;
            await writer.WriteLong(0); ;
            await writer.WriteLong(0);
            await writer.WriteLong(0);
            writer.SeekOffset(1000);

            await writer.WriteLong(ver1);
            await writer.WriteLong(ver2);
            await writer.WriteLong(ver3);
        }

    }
}
