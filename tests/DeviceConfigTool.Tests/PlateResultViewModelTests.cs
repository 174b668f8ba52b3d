/*
 * Checks PlateResultViewModel paging over a loaded batch. 25 results in pages of ten give three
 * pages, and UpdatePagination clamps any requested index into 1..TotalPageCount.
 */
using System.Collections.Generic;
using DeviceConfigTool.UI.ViewModel;
using Xunit;

namespace DeviceConfigTool.Tests
{
    public class PlateResultViewModelTests
    {
        [Fact]
        public void Pages_of_ten_are_held_between_first_and_last()
        {
            var results = new List<PlateResultModel>();
            for (int i = 0; i < 25; i++)
            {
                results.Add(new PlateResultModel { PlateName = "京A" + i.ToString("D5") });
            }
            var vm = new PlateResultViewModel();
            vm.LoadBatchData(results);

            // Page 1 holds results 0 to 9.
            vm.UpdatePagination(1);
            Assert.Equal(3, vm.TotalPageCount);
            Assert.Equal(25, vm.GetResultSize());
            Assert.Equal(10, vm.PlateResults.Count);
            Assert.Equal("京A00000", vm.PlateResults[0].PlateName);

            vm.UpdatePagination(vm.CurrentPageIndex + 1);
            Assert.Equal(2, vm.CurrentPageIndex);
            Assert.Equal("京A00010", vm.PlateResults[0].PlateName);

            // A request for page 7 is clamped to the last page, 3, which holds the remaining 5
            // results (20 to 24).
            vm.UpdatePagination(vm.CurrentPageIndex + 5);
            Assert.Equal(3, vm.CurrentPageIndex);
            Assert.Equal(5, vm.PlateResults.Count);
            Assert.Equal("京A00024", vm.PlateResults[4].PlateName);

            // Index 0 is clamped up to the first page.
            vm.UpdatePagination(0);
            Assert.Equal(1, vm.CurrentPageIndex);
            Assert.Equal("京A00000", vm.PlateResults[0].PlateName);
        }
    }
}
