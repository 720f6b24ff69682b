/*
 * Backs a screen for one duty set, which it uploads by id and checks off mark by mark. When a
 * scanned mark is found, that mark is saved as checked. Then the good's and the set's completion
 * state is recomputed from all marks, and the set is saved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvoNex.Models;
using ElvoNex.Views;
namespace ElvoNex.ViewModels
{
    public class DutySetDetailViewModel : BaseViewModel
    {
        private DutySet _dutySet;

        public DutySet DutySet
        {
            get { return _dutySet; }
            set { _dutySet = value; }
        }

        public DutySetDetailViewModel(DutySet dutySet)
        {
            _dutySet = dutySet;
            Title = _dutySet.Name;
        }

        public async Task Upload(string id)
        {
            await DataStore.UploadDutySet(id, DutySet);
        }

        public async Task<DutyGood> FindAndCheckMark(string mark)
        {
            foreach (var good in DutySet.Goods)
            {
                foreach (var markInner in good.Marks)
                {
                   if (markInner.Mark == mark)
                   {
                       DutySet.Updated = DateTime.Now;

                       markInner.Checked = true;
                       await DataStore.UpdateDutySetMark(markInner);

                       // These values are recounted from all marks rather than incremented, so
                       // rescanning a checked mark changes nothing. For example, 3 marks with 2
                       // checked give Checked false and CheckedQuantity 2.
                       good.Checked = good.Marks.All(m => m.Checked);
                       good.CheckedQuantity = good.Marks.Count(m => m.Checked);

                       DutySet.AllChecked = DutySet.Goods.All(g => g.Checked);
                       await DataStore.UpdateDutySet(DutySet);
                       return good;
                   }
                }
            }

            // Null means no good in this set holds the mark, and nothing is saved in that case.
            return null;
        }
    }
}
