using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DeviceConfigTool.UI.ViewModel
{
    /// <summary>
    /// 识别结果页的分页模型：持有全部结果，PlateResults 为当前页
    /// </summary>
    public class PlateResultViewModel
    {
        // 每页条数（ResultPage.PlateResultDataGrid_LoadingRow 的 pageSize 须与此一致）
        private const int PageSize = 10;

        private readonly List<PlateResultModel> m_AllResults = new List<PlateResultModel>();

        /// <summary>
        /// 当前页显示的结果
        /// </summary>
        public ObservableCollection<PlateResultModel> PlateResults { get; } = new ObservableCollection<PlateResultModel>();

        /// <summary>
        /// 当前页，从 1 开始
        /// </summary>
        public int CurrentPageIndex { get; private set; } = 1;

        public int TotalPageCount { get; private set; }

        public void ClearLst()
        {
            m_AllResults.Clear();
            PlateResults.Clear();
            CurrentPageIndex = 1;
            TotalPageCount = 0;
        }

        public void LoadBatchData(List<PlateResultModel> results)
        {
            m_AllResults.Clear();
            m_AllResults.AddRange(results);
            TotalPageCount = (m_AllResults.Count + PageSize - 1) / PageSize;
        }

        /// <summary>
        /// 显示第 page 页；小于 1 取第一页，超过末页取末页
        /// </summary>
        public void UpdatePagination(int page)
        {
            if (page > TotalPageCount) page = TotalPageCount;
            if (page < 1) page = 1;
            CurrentPageIndex = page;

            PlateResults.Clear();
            foreach (PlateResultModel item in m_AllResults.Skip((page - 1) * PageSize).Take(PageSize))
            {
                PlateResults.Add(item);
            }
        }

        /// <summary>
        /// 追加一条结果；当前页为末页且未满时直接显示
        /// </summary>
        public void AddOneResultModel(PlateResultModel item)
        {
            m_AllResults.Add(item);
            TotalPageCount = (m_AllResults.Count + PageSize - 1) / PageSize;
            if (CurrentPageIndex >= TotalPageCount && PlateResults.Count < PageSize)
            {
                PlateResults.Add(item);
            }
        }

        /// <summary>
        /// 持有的全部结果条数
        /// </summary>
        public int GetResultSize()
        {
            return m_AllResults.Count;
        }
    }
}
