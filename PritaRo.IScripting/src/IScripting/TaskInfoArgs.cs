/*
 * Serializable pair of public fields, a duration and a loop flag.
 */
using System;

namespace PritaRo.IScripting
{
    [Serializable]
    public  class TaskInfoArgs
    {
        public double duration;

        public bool loopped;
    }
}
