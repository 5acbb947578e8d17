/*
 * Walks every setting once per call, reporting progress as the fraction of items processed and
 * counting non-optional settings that are not in their wanted state.
 */
using PrivacyShield.Interfaces;
using System.Threading;
using LorvoTia.Core;
using LorvoTia.Core.Interfaces;

namespace PrivacyShield{
    public class PrivacyShieldCore
    {
        public delegate bool IsCancelDelegate();
        public delegate void SetProgressDelegate(double progress);

        public PrivacyShieldCore()
        {
        }

        public int Check(IsCancelDelegate isCancel, SetProgressDelegate setProgress, int sleep=200){

            int badcount = 0;
            // max counts every enumerated item, so with 10 settings progress goes 0.1, 0.2 and so
            // on up to 1.0.
            double max = PrivacyShieldSetting.SettingCount(), cur=0;

            foreach (PrivacyShieldSetting setting in PrivacyShieldSetting.Settings()){
                // Cancel ends the walk, so the returned count covers only the items seen so far.
                if (isCancel()) break;
                cur++;
                setProgress(cur / max);
				Thread.Sleep(sleep);
            	if (!setting.IsGood && !setting.IsOptional) badcount++;
        	}

            return badcount;
        }

        public int Solve(IsCancelDelegate isCancel, SetProgressDelegate setProgress){
            int badcount = 0;
            double max = PrivacyShieldSetting.SettingCount(), cur = 0;
            // Unlike Check, this walk runs to the end even after a cancel, and the count uses the
            // state read after any change, so fixed items are not counted.
            foreach(PrivacyShieldSetting setting in PrivacyShieldSetting.Settings()){
                cur++;
                setProgress(cur / max);
                Thread.Sleep(200);
                if (setting.IsAutomaticlySolvable && !isCancel()) setting.IsGood = true; // after a cancel only counted
                if (!setting.IsGood && !setting.IsOptional) badcount++;
            }
            return badcount;
        }
    }
}
