/*
 * Plain serializable container of public timing fields and a loop flag, with no behaviour.
 */
using System;

namespace PritaRo.IScripting
{
    [Serializable]
    public  class PlayInfoArgs
    {
        public double restTimeAll;
        
        public double restTime;
        
        public double duration;
        
        public double globalTime;
        
        public bool loopped;
    }
}
