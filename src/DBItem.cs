/*
 * Base for editable content items: Dirty stores the flag, and raises onDirty with null event args
 * only when the flag is set to true.
 */
using System;

public abstract class DBItem
{
    public string name { get; set; }
    public EventHandler<DBItem, EventArgs> onDirty;

    private bool _isDirty;
    public bool isDirty { get { return _isDirty; } }

    protected DBItem() { }

    public virtual void Dirty(bool yes) {
        this._isDirty = yes;

        if (yes && onDirty != null) {
            onDirty(this, null);
        }
    }
}
