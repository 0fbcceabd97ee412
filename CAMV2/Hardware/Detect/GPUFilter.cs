/*
 * Reads gpufilter.set from the working directory once, at type load, and reports a GPU name as
 * filtered when any line contains it; with no file, nothing is filtered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace CAMV2.Hardware.Detect {
    public static class GPUFilter {
        private static List<string> _filterNames;

        public static bool IsFilterByCPUID(string gpuName) {
            if (_filterNames == null)
                return false;

            foreach (var filterName in _filterNames) {
                if(filterName.Contains(gpuName))
                    return true;
            }

            return false;
        }

        static GPUFilter() {
            _filterNames = null;
            if(File.Exists("gpufilter.set"))
                _filterNames = File.ReadAllLines("gpufilter.set").ToList();
        }
    }
}
