/*
 * Pairs a name with a list of genes treated as colors; ToString returns the name, which stays null
 * after the parameterless constructor.
 */
using Common.Interfaces;
using System;
using System.Collections.Generic;

namespace Bioverse
{
    [Serializable]
    public class ColorPool : IColorPool
    {
        public List<IGene> Colors { get; set; }
        public string Name { get; set; }


        public ColorPool() { }

        public ColorPool(List<IGene> colors, string name)
        {
            Colors = colors;
            Name = name;
        }

        public override string ToString()
        {
            return this.Name;
        }

    }
}
