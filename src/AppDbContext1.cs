using System.Data.Entity;
using System.Data.Entity.Core.Objects;

namespace SolviTec
{
}
