/*
 * A marker attribute with no members, meaningful only by its presence.
 */
using System;

namespace SolviTec.Attributes
{
    public class Preskoci : Attribute
    {
    }
}
