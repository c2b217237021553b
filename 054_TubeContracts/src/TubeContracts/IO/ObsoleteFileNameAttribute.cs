/*
 * Class-level attribute that may be applied several times, recording one file name per use; the
 * name stays settable after construction.
 */
using System;

namespace TubeContracts.IO
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ObsoleteFileNameAttribute : Attribute
    {
        public ObsoleteFileNameAttribute(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
    }
}
