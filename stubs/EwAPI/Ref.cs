// Stand-in for SWE's API (EwAPI): how an API object finds and changes its record in the state.
using System;
using System.Collections.Generic;
using System.IO;
using EwAPI.State;

namespace EwAPI
{
    internal sealed class Ref<T> where T : Item
    {
        internal readonly Store Store;
        internal readonly int ProjectId, Id;
        private readonly Func<ProjectData, List<T>> inProject;
        private readonly Func<EnvData, List<T>> inEnv;

        internal Ref(Store store, int projectId, int id, Func<ProjectData, List<T>> inProject)
        {
            Store = store;
            ProjectId = projectId;
            Id = id;
            this.inProject = inProject;
        }

        internal Ref(Store store, int id, Func<EnvData, List<T>> inEnv)
        {
            Store = store;
            Id = id;
            this.inEnv = inEnv;
        }

        internal T Get(out EwErrorCode errorCode)
        {
            var project = inProject != null ? Store.Project(ProjectId) : null;
            var list = inProject != null ? (project == null ? null : inProject(project)) : inEnv(Store.Env());
            var item = list?.Find(i => i.Id == Id);
            errorCode = item == null ? EwErrorCode.EW_OBJECT_NOT_FOUND : EwErrorCode.EW_NO_ERROR;
            return item;
        }

        internal EwErrorCode Edit(Action<T> change)
        {
            if (inProject != null)
            {
                var project = Store.Project(ProjectId);
                var item = project == null ? null : inProject(project).Find(i => i.Id == Id);
                if (item == null)
                {
                    return EwErrorCode.EW_OBJECT_NOT_FOUND;
                }

                change(item);
                Store.Save(project);
            }
            else
            {
                var env = Store.Env();
                var item = inEnv(env).Find(i => i.Id == Id);
                if (item == null)
                {
                    return EwErrorCode.EW_OBJECT_NOT_FOUND;
                }

                change(item);
                Store.Save(env);
            }

            return EwErrorCode.EW_NO_ERROR;
        }

        internal object Field(string name, out EwErrorCode errorCode) => Get(out errorCode)?.Field(name);

        internal string Text(string name, out EwErrorCode errorCode) => Get(out errorCode)?.Get(name);

        internal EwErrorCode Set(string name, object value) => Edit(i => i.Set(name, value));

        internal string Translated(int index, string language, out EwErrorCode errorCode)
        {
            var item = Get(out errorCode);
            if (index < 0)
            {
                errorCode = EwErrorCode.EW_INVALID_PARAMETER;
            }

            return index < 0 ? null : item?.Get($"tra_{index}_{language}") ?? "";
        }

        internal EwErrorCode SetTranslated(int index, string language, string value) =>
            index < 0 ? EwErrorCode.EW_INVALID_PARAMETER : Set($"tra_{index}_{language}", value);

        internal string User(int index, out EwErrorCode errorCode)
        {
            var item = Get(out errorCode);
            if (index < 0)
            {
                errorCode = EwErrorCode.EW_INVALID_PARAMETER;
            }

            return index < 0 ? null : item?.Get($"usr_{index}") ?? "";
        }

        internal EwErrorCode SetUser(int index, string value) => index < 0 ? EwErrorCode.EW_INVALID_PARAMETER : Set($"usr_{index}", value);

        internal string FullPath(string path) => string.IsNullOrEmpty(path) ? "" : Path.Combine(Store.ProjectDir(ProjectId), path);
    }
}
