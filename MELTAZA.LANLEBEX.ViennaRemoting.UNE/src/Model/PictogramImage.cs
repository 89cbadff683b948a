namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    /// <summary>
    /// A monochrome pictogram decoded from the icon hex data.
    /// </summary>
    public class PictogramImage
    {
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Image data (consisting of bytes consisting of 8 bits = pixels; horizontal rows; top down)
        /// So NOT simple [160][ff,ff] array but seperate byte lines!!!
        /// </summary>
        public byte[][] Data { get; set; }
    }
}
