/*
 * A named, settable list of colour genes, both members writable.
 */
using System.Collections.Generic;

namespace Common.Interfaces
{
    public interface IColorPool
    {
        List<IGene> Colors { get; set; }

        string Name { get; set; }
    }
}
