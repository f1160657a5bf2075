/*
 * Wraps a Python picture-duplicate engine for .NET: App forwards calls to the Python object it was
 * built with, each between _Lock and _Unlock. On construction App hands Python a callback,
 * Picture_GetBlocks, that reduces an image to a string of block colours, and then wraps the Python
 * scanner. The base app builds result rows through _CreateDuplicateFile, so rows come out as this
 * DuplicateFile with its extra Dimensions column.
 */
using System;
using System.Drawing;
using OBTARIX.DupeGuru.Base;
using HS.Misc;
using Python.Runtime;

namespace dupeGuru_PE {
    public class DuplicateFile : OBTARIX.DupeGuru.Base.DuplicateFile {
        public DuplicateFile(DuplicateGroup group, PyObject pyRef) : base(group, pyRef) {}
        
        /// <summary>
        /// Columns are read by position from data, with Dimensions at slot 4 between Extension and
        /// Creation.
        /// </summary>
        new public string Name {get {return data[0];}}
        new public string Directory {get {return data[1];}}
        new public string Size {get {return data[2];}}
        new public string Extension {get {return data[3];}}
        public string Dimensions {get {return data[4];}}
        new public string Creation {get {return data[5];}}
        new public string Modification {get {return data[6];}}
        new public string Match {get {return data[7];}}
        new public string DupeCount {get {return data[8];}}
    }
    
    public class Scanner : OBTARIX.DupeGuru.Base.Scanner {
        public Scanner(PyObject pyRef) : base(pyRef) {}
        
        public bool MatchScaled {
            // The flag reaches Python's match_factory as the integer 1 or 0.
            set {
                _Lock();
                PyObject matchFactory = _py.GetAttr("match_factory");
                matchFactory.SetAttr("match_scaled",new PyInt(Convert.ToByte(value)));
                _Unlock();
            }
        }
    }
    
    public class App : OBTARIX.DupeGuru.Base.App {
        public App(PyObject pyRef) : base(pyRef) {
            _Lock();
            // Python keeps this delegate and calls it to get the block colours of each picture.
            PictureBlockCallback pictureCallback = new PictureBlockCallback(Picture_GetBlocks);
            _py.InvokeMethod(
                "SetPictureCallbacks",
                PyObject.FromManagedObject(pictureCallback)
            );
            _scanner = new Scanner(_py.GetAttr("scanner"));
            _Unlock();
        }
        
        public override OBTARIX.DupeGuru.Base.DuplicateFile _CreateDuplicateFile(DuplicateGroup group, PyObject pyRef) {
            return new DuplicateFile(group, pyRef);
        }
        
        public void ClearPicureCache() {
            _Lock();
            _py.InvokeMethod("ClearPictureCache");
            _Unlock();
        }
        
        public void Quit() {
            _Lock();
            _py.InvokeMethod("Quit");
            _Unlock();
        }
        
        private string Picture_GetBlocks(string picturePath, int blockCount, int scanArea) {
            string result = null;
            Bitmap bitmap = null;
            FastBitmapHelper helper = null;
            // Any failure, such as a blockCount of 0 or an unreadable file, is swallowed: the
            // caller gets null if it came before the loop, or else the string built so far.
            try {
                bitmap = Image.FromFile(picturePath) as Bitmap;
                helper = new FastBitmapHelper(bitmap);
                int width = bitmap.Width;
                int height = bitmap.Height;
                // Only a positive scanArea clips, keeping the top-left scanArea pixels in each
                // direction.
                if ((scanArea > 0) && (width > scanArea)) width = scanArea;
                if ((scanArea > 0) && (height > scanArea)) height = scanArea;
                // Each block side is the dimension divided by blockCount, and at least 1. The
                // counts are then the dimension divided by that side, so a remainder can add
                // blocks: 100x50 with blockCount 15 gives 6x3 blocks, 16 across and 16 down.
                int blockHeight = height / blockCount;
                if (blockHeight < 1) blockHeight = 1;
                int blockWidth = width / blockCount;
                if (blockWidth < 1) blockWidth = 1;
                int horizontalCount = width / blockWidth;
                int verticalCount = height / blockHeight;
                result = "";
                for (int i=0; i<verticalCount; i++) {
                    for (int j=0; j<horizontalCount; j++) {
                        Color color = helper.GetBlock(new Rectangle(j * blockWidth, i * blockHeight, blockWidth, blockHeight));
                        // Each block adds six hex digits, rows top to bottom, so 256 blocks give
                        // 1536 characters.
                        string hex = String.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                        result = result + hex;
                    }
                }
            }
            catch (Exception) {}
            finally {
                if (helper != null) helper.Release();
                if (bitmap != null) bitmap.Dispose();
            }
            return result;
        }
    }
}
