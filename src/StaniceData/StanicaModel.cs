/*
 * A bindable view of a station record that raises PropertyChanged from every setter and converts
 * to and from the Stanice entity. The two explicit operators copy the same seven values each way
 * and map null to null, so a station can be loaded, edited in a bound view and written back.
 * TipStanice and sttpID share one backing field, so either setter notifies under both names.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolviTec.StaniceData
{
    public class StanicaModel : INotifyPropertyChanged
    {
        private short _stnId;
        private string _computerName;
        private string _nazivStanice;
        private Guid? _idstn;
        private byte? _sttpId;
        private byte[] _version;
        private bool _aktivna;

        /// <summary>
        /// A null sttpID reads as NEDEFINISAN. Any other byte is cast straight to TIPOVISTANICA,
        /// whether or not it names a defined member.
        /// </summary>
        public TIPOVISTANICA TipStanice
        {
            get
            {
                if (_sttpId == null)
                {
                    return TIPOVISTANICA.NEDEFINISAN;
                }
                else
                {
                    return (TIPOVISTANICA)_sttpId;
                }
            }
            set
            {
                _sttpId = (byte)value;
                RaisePropertyChanged();
                // Both names are raised because sttpID reads the same field that was just changed.
                RaisePropertyChanged(nameof(sttpID));
            }
        }


        public short stnID
        {
            get { return _stnId; }
            set
            {
                _stnId = value;
                RaisePropertyChanged();
            }
        }

        public string computerName
        {
            get { return _computerName; }
            set
            {
                _computerName = value;
                RaisePropertyChanged();
            }
        }

        public string nazivStanice
        {
            get { return _nazivStanice; }
            set
            {
                _nazivStanice = value;
                RaisePropertyChanged();
            }
        }

        public bool aktivna
        {
            get { return _aktivna; }
            set
            {
                _aktivna = value;
                RaisePropertyChanged();
            }
        }


        public Guid? IDSTN
        {
            get { return _idstn; }
            set
            {
                _idstn = value;
                RaisePropertyChanged();
            }
        }

        public byte? sttpID
        {
            get { return _sttpId; }
            set
            {
                _sttpId = value;
                RaisePropertyChanged();
                // In the same way, this setter notifies TipStanice, whose getter depends on this
                // field.
                RaisePropertyChanged(nameof(TipStanice));
            }
        }

        public byte[] version
        {
            get { return _version; }
            set
            {
                _version = value;
                RaisePropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed. With no
        /// subscribers the event is not invoked.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
        }

        public static explicit operator StanicaModel(Stanice from)
        {
            StanicaModel STN = null;
            if (from != null)
            {
                // The initializer goes through the setters, so events fire, but the new object has
                // no subscribers yet. The version array is shared by reference, not copied.
                STN = new StanicaModel
                {
                    IDSTN = from.IDSTN,
                    computerName = from.computerName,
                    nazivStanice = from.nazivStanice,
                    aktivna = from.aktivna,
                    stnID = from.stnID,
                    sttpID = from.sttpID,
                    version = from.version
                };
            }
            return STN;
        }

        public static explicit operator Stanice(StanicaModel from)
        {
            Stanice STN = null;
            if (from != null)
            {
                // Copies the same fields back into a newly constructed entity that is not attached
                // to any context.
                STN = new Stanice
                {
                    IDSTN = from.IDSTN,
                    computerName = from.computerName,
                    nazivStanice = from.nazivStanice,
                    aktivna = from.aktivna,
                    stnID = from.stnID,
                    sttpID = from.sttpID,
                    version = from.version
                };
            }

            return STN;
        }



    }
}
