/*
 * Holds one of five value types, tagged by a private Selection, and encodes whichever one is
 * selected. Each typed constructor sets the matching property, records its Selection and sets the
 * other four to null. Encode then switches on selection and calls Encode on the body that
 * constructor set. The byte-array constructor instead tries every body type at the same start
 * position and keeps each one that parses without throwing.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class WptsValueCfmTag : IEncodable
    {
        /// <summary>
        /// Fixed at 2 for the whole union. Callers round their offset up to this value before
        /// decoding the tag.
        /// </summary>
        public static int Alignment
        { 
            get 
            {
                const int unionAlignment = 2;
                return unionAlignment;
            } 
        }

        private enum Selection
        {
            PruCtrl = 0,
            PtuStatic = 1,
            PruStatic = 2,
            PruDynamic = 3,
            PruAlert = 4
        }

        /// <summary>
        /// Set only by the typed constructors. Encode switches on it to choose which property to
        /// encode.
        /// </summary>
        private Selection selection;

        private WptsPruControl pruCtrl;
        public WptsPruControl PruCtrl { get { return pruCtrl; } private set { pruCtrl = value; } }

        private WptsPtuStatic ptuStatic;
        public WptsPtuStatic PtuStatic { get { return ptuStatic; } private set { ptuStatic = value; } }

        private WptsPruStatic pruStatic;
        public WptsPruStatic PruStatic { get { return pruStatic; } private set { pruStatic = value; } }

        private WptsPruDynamic pruDynamic;
        public WptsPruDynamic PruDynamic { get { return pruDynamic; } private set { pruDynamic = value; } }

        private WptsPruAlert pruAlert;
        public WptsPruAlert PruAlert { get { return pruAlert; } private set { pruAlert = value; } }


        public WptsValueCfmTag(WptsPruControl pruCtrl) { this.selection = Selection.PruCtrl; this.PruCtrl = pruCtrl; this.PtuStatic = null; this.PruStatic = null; this.PruDynamic = null; this.PruAlert = null;}
        public WptsValueCfmTag(WptsPtuStatic ptuStatic) { this.selection = Selection.PtuStatic; this.PtuStatic = ptuStatic; this.PruCtrl = null; this.PruStatic = null; this.PruDynamic = null; this.PruAlert = null;}
        public WptsValueCfmTag(WptsPruStatic pruStatic) { this.selection = Selection.PruStatic; this.PruStatic = pruStatic; this.PruCtrl = null; this.PtuStatic = null; this.PruDynamic = null; this.PruAlert = null;}
        public WptsValueCfmTag(WptsPruDynamic pruDynamic) { this.selection = Selection.PruDynamic; this.PruDynamic = pruDynamic; this.PruCtrl = null; this.PtuStatic = null; this.PruStatic = null; this.PruAlert = null;}
        public WptsValueCfmTag(WptsPruAlert pruAlert) { this.selection = Selection.PruAlert; this.PruAlert = pruAlert; this.PruCtrl = null; this.PtuStatic = null; this.PruStatic = null; this.PruDynamic = null;}

        /// <summary>
        /// Each attempt copies offset into its own position, so every body type reads the same
        /// bytes and the caller's offset is left unchanged. A body whose constructor throws stays
        /// null, and the exception is discarded.
        /// </summary>
        public WptsValueCfmTag(byte[] data, ref int offset) 
        {
            try { int position = offset; this.PruCtrl = new WptsPruControl(data, ref position); } catch { }
            try { int position = offset; this.PtuStatic = new WptsPtuStatic(data, ref position); } catch { }
            try { int position = offset; this.PruStatic = new WptsPruStatic(data, ref position); } catch { }
            try { int position = offset; this.PruDynamic = new WptsPruDynamic(data, ref position); } catch { }
            try { int position = offset; this.PruAlert = new WptsPruAlert(data, ref position); } catch { }
        }

        /// <summary>
        /// Returns an empty block when selection matches no case. Otherwise the selected body's
        /// encoding is appended to a new block.
        /// </summary>
        public DataBlock Encode() 
        {

            DataBlock block = new DataBlock();
            DataBlock encoded = new DataBlock();
            switch (this.selection)
            {
                case Selection.PruCtrl: encoded = this.PruCtrl.Encode(); break;
                case Selection.PtuStatic: encoded = this.PtuStatic.Encode(); break;
                case Selection.PruStatic: encoded = this.PruStatic.Encode(); break;
                case Selection.PruDynamic: encoded = this.PruDynamic.Encode(); break;
                case Selection.PruAlert: encoded = this.PruAlert.Encode(); break;
                default: break;
            }
            block.Add(encoded);
            return block;
        }
    }
}
