/*
 * Describes a simulated organism: its cycle, life and energy budgets, its position, and a genotype
 * held as one gene list per chromosome. It also declares the actions a tube drives on it. Act
 * reports whether the organism is alive, ready to split or dead.
 */
using Common.Interfaces;
using System.Collections.Generic;

namespace Common
{
    public interface IOrganism
    {
        int Cycle { get; set; }

        int LifeTime { get; set; }

        int MoveCost { get; set; }

        int Energy { get; set; }

        int ID { get; set; }

        string Species { get; }

        int Generation { get; }

        List<IGene>[] Genotype { get; }

        int CriticalMass { get; }

        int PositionX { get; }

        int PositionY { get; }

        IResource[,] ResourceTable { set; }

        ITube TestTube { get; set; }

        void Consume();

        byte Sense(byte changeX, byte changeY);

        void Move(byte changeX, byte changeY);

        OrganismState Act();

        void ImmortalAct();

        void ResetState();

        string[] PrintPhenotype();
    }
}
