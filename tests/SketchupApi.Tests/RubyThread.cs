using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Eltador.Ruby;
using SketchupHost;

namespace SketchupApi.Tests;

/// <summary>
/// Owns the one thread that boots Ruby and makes every Ruby call; each test's body runs on it.
/// </summary>
public static class RubyThread
{
    private static readonly BlockingCollection<Action> Work = new();

    static RubyThread()
    {
        var thread = new Thread(() =>
        {
            Host.Boot();
            foreach (var work in Work.GetConsumingEnumerable()) work();
        }, 64 * 1024 * 1024) { IsBackground = true };
        thread.Start();
    }

    /// <summary>
    /// Runs <paramref name="body"/> on the Ruby thread against a new model, rethrowing its failure.
    /// </summary>
    public static void Run(Action body)
    {
        ExceptionDispatchInfo failure = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            try
            {
                Eval("Sketchup.file_new");
                body();
            }
            catch (Exception e)
            {
                failure = ExceptionDispatchInfo.Capture(e);
            }
            finally
            {
                done.Set();
            }
        });
        done.Wait();
        failure?.Throw();
    }

    /// <summary>
    /// Evaluates Ruby in the host: how a test plays SketchUp's user or reads the host's state.
    /// </summary>
    public static RubyValue Eval(string code) => RubyApi.Do.rb_eval_string(code);
}
