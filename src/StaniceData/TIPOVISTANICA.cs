/*
 * Station type values 0 to 2, each with a Description attribute text; the numbers match those of
 * PTipoviTerminala.
 */
using System.ComponentModel;
using System.Data.Entity;
using BasicUtils;
using System.Data.Entity.Core.Objects;

namespace SolviTec.StaniceData
{
    public enum TIPOVISTANICA { [Description("Nedefinisan")] NEDEFINISAN = 0, [Description("Računar")] RACUNAR = 1, [Description("Mobilni terminal")] MTERMINAL = 2  }


}
