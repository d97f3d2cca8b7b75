namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;

    /// <summary>
    /// Content of HRS
    /// </summary>
    public class HrsContent : IEncodable
    {
        /// <summary>
        /// service info
        /// </summary>
        public PrfSvc Svc { get; private set; }

        /// <summary>
        /// characteristic info:HRS_HR_MEAS,  BODY_SENSOR_LOC, HR_CTNL_PT
        /// </summary>
        public Chars3Array Chars { get; private set; }
        
        /// <summary>
        /// characteristic Descriptors
        /// </summary>
        public ushort Descs { get; private set; }
        
        /// <summary>
        /// Alignment
        /// </summary>
        public static int Alignment
        {
	        get
	        {
	            // The content aligns to its strictest member: the service record, the
	            // characteristic array, or 2 for the ushort Descs.
	            return Math.Max(Math.Max(Math.Max(1, PrfSvc.Alignment), Chars3Array.Alignment), 2);
	        }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HrsContent"/> class.
        /// </summary>
        /// <param name="svc">Used to initialize <see cref="P:Svc"/>.</param>
        /// <param name="chars">Used to initialize <see cref="P:Chars"/>.</param>
        /// <param name="descs">Used to initialize <see cref="P:Descs"/>.</param>
        public HrsContent(PrfSvc svc, Chars3Array chars, ushort descs)
        {
            this.Svc = svc;
            this.Chars = chars;
            this.Descs = descs;
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrsContent"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrsContent(byte[] data, ref int offset)
        {
            // Each member is aligned before decoding, in the same order as Encode writes them;
            // reordering either side would misread every later field.
            offset = ((offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment) * 
	            	PrfSvc.Alignment;
            this.Svc = new PrfSvc(data, ref offset);
            offset = ((offset + Chars3Array.Alignment - 1) / Chars3Array.Alignment) * 
	            	Chars3Array.Alignment;
            this.Chars = new Chars3Array(data, ref offset);
            // Descs is 16 bits, so it is read from an even offset after the characteristic array.
            offset = ((offset + 1) / 2) * 2;
            this.Descs = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        DataBlock data = new DataBlock();
            while((data.Count % PrfSvc.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Svc.Encode());
            while((data.Count % Chars3Array.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Chars.Encode());
            while((data.Count % 2) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Descs);
            // Pads the total size to a multiple of the content's alignment so the block matches
            // the size the decoder expects.
            while((data.Count % HrsContent.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
	        return data;
        }
    }

    /// <summary>
    /// Heart rate measurement structure
    /// </summary>
    public class HrsHrMeas : IEncodable
    {
        /// <summary>
        /// Measurement Flags field
        /// </summary>
        public byte Flags { get; private set; }
        
        /// <summary>
        /// Number of RR interval
        /// </summary>
        public byte NbRrInterval { get; private set; }
        
        /// <summary>
        /// RR intervals
        /// </summary>
        public Word4Array RrIntervals { get; private set; }
        
        /// <summary>
        /// Heart Rate Value
        /// </summary>
        public ushort HeartRate { get; private set; }
        
        /// <summary>
        /// Energy Expanded Value
        /// </summary>
        public ushort EnergyExpended { get; private set; }
        
        /// <summary>
        /// Alignment
        /// </summary>
        public static int Alignment
        {
	        get
	        {
	            // The measurement aligns to the largest of its members: two bytes, the interval
	            // array, and two 16-bit values; at least 2.
	            return Math.Max(Math.Max(Math.Max(Math.Max(
		        Math.Max(1, 1), 1), 
			Word4Array.Alignment), 2), 2);
	        }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HrsHrMeas"/> class.
        /// </summary>
        /// <param name="flags">Used to initialize <see cref="P:Flags"/>.</param>
        /// <param name="nbRrInterval">Used to initialize <see cref="P:NbRrInterval"/>.</param>
        /// <param name="rrIntervals">Used to initialize <see cref="P:RrIntervals"/>.</param>
        /// <param name="heartRate">Used to initialize <see cref="P:HeartRate"/>.</param>
        /// <param name="energyExpended">Used to initialize <see cref="P:EnergyExpended"/>.</param>
        public HrsHrMeas(byte flags, byte nbRrInterval, Word4Array rrIntervals, ushort heartRate, ushort energyExpended)
        {
            this.Flags = flags;
            this.NbRrInterval = nbRrInterval;
            this.RrIntervals = rrIntervals;
            this.HeartRate = heartRate;
            this.EnergyExpended = energyExpended;
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HrsHrMeas"/> class.
        /// </summary>
        /// <param name="data">Data to decode.</param>
        /// <param name="offset">Array offset on which the decoding will start.</param>
        public HrsHrMeas(byte[] data, ref int offset)
        {
            this.Flags = Utility.ReadUInt8(data, offset++);
            this.NbRrInterval = Utility.ReadUInt8(data, offset++);
            // After Flags and NbRrInterval, offset 2 is already aligned for Word4Array alignments
            // up to 2, but larger alignments insert padding.
            offset = ((offset + Word4Array.Alignment - 1) / Word4Array.Alignment) * 
	            	Word4Array.Alignment;
            this.RrIntervals = new Word4Array(data, ref offset);
            // All intervals are decoded as the array defines them, whatever NbRrInterval says; the
            // count is not used to limit them.
            offset = ((offset + 1) / 2) * 2;
            this.HeartRate = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // HeartRate ends on an even offset, so this rounding never moves it, but it keeps
            // EnergyExpended aligned if the order changes.
            offset = ((offset + 1) / 2) * 2;
            this.EnergyExpended = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
        
        /// <summary>
        /// Encodes the current object to a byte array.
        /// </summary>
        /// <returns>DataBlock containing the encoded current object.</returns>
        public DataBlock Encode()
        {
	        DataBlock data = new DataBlock();
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.Flags);
            while((data.Count % 1) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.NbRrInterval);
            while((data.Count % Word4Array.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.RrIntervals.Encode());
            while((data.Count % 2) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.HeartRate);
            while((data.Count % 2) != 0)
            {
                data.Add((byte)0);
            }
            
            data.Add(this.EnergyExpended);
            // Trailing padding rounds the size up to the alignment, matching how an enclosing
            // decoder advances past this structure.
            while((data.Count % HrsHrMeas.Alignment) != 0)
            {
                data.Add((byte)0);
            }
            
	        return data;
        }
    }
}
