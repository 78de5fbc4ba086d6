/*
 * Extends the cal-file store with whole-file operations by name: zeroing, filling from nested
 * double lists or bytes, padding and fetching.
 */
using System;
using System.Collections.Generic;

namespace E7770CalFileLibrary.Interface
{
    public interface IStoreCalFilesEx : IStoreCalFiles
    {
        void InitAllFilesToZero();
        void FillCalFile(String calFileName, List<List<double>> data);
        void FillCalFileFromBytes(String calFileName, Byte[] fileAsBytes);
        void AddZeroPaddedFile(String fileName);
        List<List<double>> FetchCalFile(String calFileName);
    }
}
