/*
 * Runs each registered one-off script at most once per store. A GlobalSetting whose Id is the
 * script's key marks the script as done, and scripts with that marker are skipped. The marker
 * holds the UTC completion time and is created and committed only after the script returns. A
 * script that throws is therefore logged, left unmarked and tried again on the next RunAll.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.OneOffScripts;
using ElneTia.Interfaces;

namespace ElneTia.Client
{
    public class ScriptRunner
    {
        private readonly IAccessor _accessor;
        private readonly IUnitOfWork _unitOfWork;

        public ScriptRunner(IAccessor accessor, IUnitOfWork unitOfWork)
        {
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        public void RunAll()
        {
            // Scripts run one after another in the order GetAll returns them. A script that throws
            // is caught inside Run, so later scripts still run.
            var scripts = _accessor.GetAll<IOneOffScript>();

            foreach (var script in scripts)
            {
                Run(script);
            }
        }

        private void Run(IOneOffScript script)
        {
            // This lookup sits outside the try block: if more than one setting has the key,
            // SingleOrDefault throws and RunAll stops.
            var oneOffScriptStatus = _unitOfWork.Query<GlobalSetting>().SingleOrDefault(x => x.Id == script.OneOffScriptKey);
            if (oneOffScriptStatus != null) return;

            var stopwatch = new Stopwatch();
            try
            {
                TrackingLastFileLogger.Log($"Running script {script.OneOffScriptKey}", nameof(ScriptRunner), false);
                stopwatch.Start();
                script.Run(_accessor);

                _unitOfWork.Create<GlobalSetting>(x =>
                {
                    x.Id = script.OneOffScriptKey;
                    x.Value = DateTime.UtcNow.ToString();
                });

                _unitOfWork.Commit();
            }
            catch (Exception e)
            {
                TrackingLastFileLogger.Log($"Exception running one-off script {script.OneOffScriptKey}: {e}", GetType().Name, true);
                return;
            }
            // The elapsed time covers the script plus creating and committing its marker.
            TrackingLastFileLogger.Log($"Finished running one-off script {script.OneOffScriptKey}. Elapsed time {stopwatch.ElapsedMilliseconds} ms.", GetType().Name, false);
        }
    }
}
