using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Describes the value of a Wpts Value Ind Tag
    /// </summary>
    public class WptsValueIndTag : IEncodable
    {
        public static int Alignment { get { return 2; } }

        // tagType indicates which of PruControl, PtuStatic or AlertCcc is encoded.
        enum TagType
        {
            PruControl = 0,
            PtuStatic = 1,
            AlertCcc = 2
        }

        private TagType tagType;

        public WptsPruControl PruControl { get; private set; }

        public WptsPtuStatic PtuStatic { get; private set; }

        public ushort AlertCcc { get; private set; }

        /// <summary>
        /// Constructor with Value of type WptsPruControl
        /// </summary>
        public WptsValueIndTag(WptsPruControl pruControl)
        {
            this.tagType = TagType.PruControl;
            this.PruControl = pruControl;
            this.PtuStatic = null;
            this.AlertCcc = 0;
        }

        /// <summary>
        /// Consturctor with Value of type WptsPtuStatic
        /// </summary>
        /// <param name="ptuStatic">Value as WptsPtuStatic</param>
        public WptsValueIndTag(WptsPtuStatic ptuStatic)
        {
            this.tagType = TagType.PtuStatic;
            this.PtuStatic = ptuStatic;
            this.PruControl = null;
            this.AlertCcc = 0;
        }

        /// <summary>
        /// Constructor with Value of type UInt16
        /// </summary>
        /// <param name="alertCcc">Value as UInt16</param>
        public WptsValueIndTag(ushort alertCcc)
        {
            this.tagType = TagType.AlertCcc;
            this.AlertCcc = alertCcc;
            this.PruControl = null;
            this.PtuStatic = null;
        }

        /// <summary>
        /// Does not record which value was decoded. tagType stays at its default, PruControl, so
        /// Encode on an instance built here takes the PruControl branch.
        /// </summary>
        public WptsValueIndTag(byte[] data, ref int offset)
        {
            // Each candidate is parsed from its own copy of the offset, so one attempt cannot move
            // the start of the next, and the caller's offset is never advanced. A failed parse is
            // swallowed and leaves that property at its default, null or 0.
            try { int of0 = offset; PruControl = new WptsPruControl(data, ref of0); } catch { }
            try { int of1 = offset; PtuStatic = new WptsPtuStatic(data, ref of1); } catch { }
            try
            {
                // Check alignment
                int alertOffset = (offset + 1) / WptsValueIndTag.Alignment * WptsValueIndTag.Alignment;
                AlertCcc = Utility.ReadUInt16LittleEndian(data, alertOffset);
            }
            catch { }
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            DataBlock payload = new DataBlock();

            // Only the value chosen by the constructor is written; the other two are ignored. A
            // PruControl or PtuStatic constructed with null reaches Encode as null here.
            switch (tagType)
            {
                case TagType.PruControl:
                    payload = PruControl.Encode();
                    break;

                case TagType.PtuStatic:
                    payload = PtuStatic.Encode();
                    break;

                case TagType.AlertCcc:
                    // AlertCcc takes the ushort overload of Add, so this tag writes two bytes.
                    payload.Add(AlertCcc);
                    break;
            }

            block.Add(payload);

            return block;
        }
    }


    /// <summary>
    /// Read Request Indication Event
    /// 
    /// Describes an attribute which needs to be read by the application when
    /// the application receives a Read Request from the PTU. The application
    /// has to read the relevant value and write it back to the Service.
    /// </summary>
    public class WptsValueReqInd
    {
        /// <summary>
        /// This is an enumeration of the various attributes that the
        /// embedded Service might require from the application when 
        /// receiving a Read Request from the PTU.
        /// See the enum Wpts.AttribId value
        /// </summary>
        public byte AttribId { get; private set; }

        public WptsValueReqInd(byte[] data, ref int offset)
        {
            // Reads a single byte, and the post-increment moves only the local copy one past it.
            AttribId = Utility.ReadUInt8(data, offset++);
        }
    }
}
