/*
 * Looks up five layer numbers by name on first access and caches them in static fields, with -1
 * meaning not yet looked up.
 */
using UnityEngine;

public static class LayerDefinitions
{
    /// <summary>
    /// LayerMask.NameToLayer also returns -1 for an unknown name, so a missing layer is looked up
    /// again on every access and its property keeps returning -1.
    /// </summary>
    static int      s_layer_arena           = -1;

    static int      s_layer_ignore_main     = -1;

    static int      s_layer_ui              = -1;

    static int      s_layer_ui_3d           = -1;

    static int      s_layer_units           = -1;

    //--------------------------------------------------------------------------

    public static int Arena
    {
        get
        {
            if (-1 == s_layer_arena)
            {
                s_layer_arena = LayerMask.NameToLayer("Arena");
            }

            return s_layer_arena;
        }
    }

    public static int IgnoreMain
    {
        get
        {
            if (-1 == s_layer_ignore_main)
            {
                s_layer_ignore_main = LayerMask.NameToLayer("IgnoreMain");
            }

            return s_layer_ignore_main;
        }
    }

    public static int UI
    {
        get
        {
            if (-1 == s_layer_ui)
            {
                s_layer_ui = LayerMask.NameToLayer("UI");
            }

            return s_layer_ui;
        }
    }

    public static int UI3D
    {
        get
        {
            if (-1 == s_layer_ui_3d)
            {
                s_layer_ui_3d = LayerMask.NameToLayer("UI3D");
            }

            return s_layer_ui_3d;
        }
    }

    public static int Units
    {
        get
        {
            if (-1 == s_layer_units)
            {
                s_layer_units = LayerMask.NameToLayer("Units");
            }

            return s_layer_units;
        }
    }
}
