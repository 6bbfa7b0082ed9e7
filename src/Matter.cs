/*
 * Base for placed objects: grid position, ID and tube. The tube is not serialized, so it is null
 * after deserialization until it is set again.
 */
using Common.Interfaces;
using System;

namespace Bioverse
{
    [Serializable]
    public abstract class Matter
    {
        [NonSerialized]
        private ITube _testTube;

        public int PositionX { get; set; }

        public int PositionY { get; set; }

        public int ID { get; set; }

        public ITube TestTube
        {
            get { return _testTube; }
            set { _testTube = value; }
        }
    }
}
