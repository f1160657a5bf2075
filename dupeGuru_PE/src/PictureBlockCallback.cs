/*
 * Declares a callback taking a picture path, block count and scan area, returning a string.
 */
namespace dupeGuru_PE {
	public delegate string PictureBlockCallback(string picturePath, int blockCount, int scanArea);
}
