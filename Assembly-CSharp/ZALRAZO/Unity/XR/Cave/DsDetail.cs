/*
 * Holds one pad's slot, state, model, connection, battery and a 6-byte address, and also keeps the
 * address as colon-separated uppercase hex text. Load refills an existing instance in place and
 * returns it, so a single object can be reused.
 */
namespace ZALRAZO.Unity.XR.Cave
{
    public class DsDetail
    {
        protected DsPadId   _pad;
        protected DsModel   _model;
        protected DsConnection _mode;
        protected DsBattery _charge;
        protected DsState   _state;
        /// <summary>
        /// A fixed 6-byte buffer that both the constructor and Load copy into. After the default
        /// constructor, local stays null until Load runs.
        /// </summary>
        protected byte[]    m_Local = new byte[6];

        public DsDetail()
        {}

        public DsDetail(DsPadId PadId, DsState State, DsModel Model, byte[] Mac, DsConnection Mode, DsBattery Level)
        {
            _pad = PadId;
            _state = State;
            _model = Model;
            _mode = Mode;
            _charge = Level;
            
            // Copies exactly 6 bytes. A Mac shorter than 6 throws, and any bytes beyond the sixth
            // are ignored.
            System.Array.Copy(Mac, m_Local, m_Local.Length);
            // Each byte becomes two uppercase hex digits. For example,
            // {0x0A,0x1B,0x2C,0x3D,0x4E,0x5F} gives "0A:1B:2C:3D:4E:5F".
            local = $"{m_Local[0]:X2}:{m_Local[1]:X2}:{m_Local[2]:X2}:{m_Local[3]:X2}:{m_Local[4]:X2}:{m_Local[5]:X2}";
        }

        internal DsDetail Load(DsPadId PadId, DsState State, DsModel Model, byte[] Mac, DsConnection Mode, DsBattery Level)
        {
            _pad = PadId;
            _state = State;
            _model = Model;
            _mode = Mode;
            _charge = Level;

            System.Array.Copy(Mac, m_Local, m_Local.Length);
            local = $"{m_Local[0]:X2}:{m_Local[1]:X2}:{m_Local[2]:X2}:{m_Local[3]:X2}:{m_Local[4]:X2}:{m_Local[5]:X2}";

            // Returning this lets a caller refill and use the same instance in one expression.
            return this;
        }

        public DsPadId pad => _pad;
        public DsState state => _state;
        public DsModel model => _model;
        public string local { get; private set; }
        public DsConnection mode => _mode;
        public DsBattery charge => _charge;
    }
}
