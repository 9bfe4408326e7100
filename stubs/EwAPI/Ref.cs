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

        internal T Get(out EwErrorCode errorCode) => Find(out _, out _, out errorCode);

        // The record with its project (or, for environment records, the environment) as loaded.
        private T Find(out ProjectData project, out EnvData env, out EwErrorCode errorCode)
        {
            project = inProject != null ? Store.Project(ProjectId) : null;
            env = inProject == null ? Store.Env() : null;
            var item = (project != null ? inProject(project) : env != null ? inEnv(env) : null)?.Find(i => i.Id == Id);
            errorCode = item == null ? EwErrorCode.EW_OBJECT_NOT_FOUND : EwErrorCode.EW_NO_ERROR;
            return item;
        }

        internal EwErrorCode Edit(Action<T> change)
        {
            var item = Find(out var project, out var env, out var errorCode);
            if (item != null)
            {
                change(item);
                if (project != null)
                {
                    Store.Save(project);
                }
                else
                {
                    Store.Save(env);
                }
            }

            return errorCode;
        }

        internal object Field(string name, out EwErrorCode errorCode) => Get(out errorCode)?.Field(name);

        internal string Text(string name, out EwErrorCode errorCode) => Get(out errorCode)?.Get(name);

        internal EwErrorCode Set(string name, object value) => Edit(i => i.Set(name, value));

        internal string Translated(int index, string language, out EwErrorCode errorCode) => Indexed(index, $"tra_{index}_{language}", out errorCode);

        internal EwErrorCode SetTranslated(int index, string language, string value) =>
            index < 0 ? EwErrorCode.EW_INVALID_PARAMETER : Set($"tra_{index}_{language}", value);

        internal string User(int index, out EwErrorCode errorCode) => Indexed(index, $"usr_{index}", out errorCode);

        private string Indexed(int index, string name, out EwErrorCode errorCode)
        {
            var item = Get(out errorCode);
            if (index < 0)
            {
                errorCode = EwErrorCode.EW_INVALID_PARAMETER;
            }

            return index < 0 ? null : item?.Get(name) ?? "";
        }

        internal EwErrorCode SetUser(int index, string value) => index < 0 ? EwErrorCode.EW_INVALID_PARAMETER : Set($"usr_{index}", value);

        internal string FullPath(string path) => string.IsNullOrEmpty(path) ? "" : Path.Combine(Store.ProjectDir(ProjectId), path);
    }

    internal static class Result
    {
        // What a call that cannot fail hands back: its result, and EW_NO_ERROR.
        internal static T Ok<T>(T result, out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            return result;
        }
    }
}
