/*
 * Tracks a fixed set of work items and raises OnAllItemsFinished once all of them are finished.
 * StartProgress creates the items, each worker takes one with GetNextItem and reports through
 * SetProgress and Finish. The last Finish raises the event, and GetProgress averages all items.
 */
using System;
using System.Collections.Generic;


namespace WorldCreator3.Generating.Export;

public class ProgressHandler
{
    public event Action OnAllItemsFinished;

    /// <summary>
    /// True until StartProgress runs, and true again when the event fires, through the handler
    /// attached in the constructor.
    /// </summary>
    public bool Finished { get; set; } = true;

    List<ProgressItem> items = new List<ProgressItem>();
    int currentIndex = 0;
    readonly object syncRoot = new object();
    bool raised;

    public ProgressHandler()
    {
        OnAllItemsFinished += OnAllItemsFinished_OnAllItemsFinished;
    }

    private void OnAllItemsFinished_OnAllItemsFinished()
    {
        Finished = true;
    }

    private void CheckFinished()
    {
        // The check and the raised update happen under one lock, so the event fires at most once
        // per StartProgress or Abort; it is invoked after the lock is released.
        lock (syncRoot)
        {
            foreach (var item in items)
            {
                if (item.finishedFlag == 0)
                    return;
            }
            if (raised)
                return;
            raised = true;
        }

        OnAllItemsFinished?.Invoke();
    }

    public void StartProgress(int itemCount)
    {
        Finished = false;
        lock (syncRoot)
        {
            currentIndex = 0;
            items.Clear();
            // With zero items the event is raised right here, and raised is set so a later
            // CheckFinished cannot fire it again.
            raised = itemCount == 0;
            for (int i = 0; i < itemCount; i++)
                items.Add(new ProgressItem(this));
        }
        if (itemCount == 0)
            OnAllItemsFinished?.Invoke();
    }


    public void Abort()
    {
        lock (syncRoot)
        {
            items.Clear();
            currentIndex = 0;
            raised = false;
        }
        // The list is now empty, so this check finds nothing unfinished and raises the event,
        // which sets Finished.
        CheckFinished();
    }

    public IProgressItem GetNextItem()
    {
        // Items are handed out in creation order; asking for more than itemCount throws.
        return items[currentIndex++];
    }

    public float GetProgress()
    {
        float value = 0;
        foreach (var item in items)
            value += item.Progress;
        return value / items.Count;
    }

    class ProgressItem : IProgressItem
    {
        public float Progress;
        public int finishedFlag;
        ProgressHandler handler;

        public ProgressItem(ProgressHandler handler)
        {
            this.handler = handler;
        }

        public void SetProgress(float progress)
        {
            // Once finished, later updates are ignored so the item stays at 1.
            if (finishedFlag == 1)
                return;
            System.Threading.Interlocked.Exchange(ref Progress, progress);
        }

        public void Finish()
        {
            // The flag is set before CheckFinished so this item already counts as finished.
            System.Threading.Interlocked.Exchange(ref finishedFlag, 1);
            System.Threading.Interlocked.Exchange(ref Progress, 1);
            handler.CheckFinished();
        }
    }
}
