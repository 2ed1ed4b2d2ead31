/*
 * Shows a debug overlay with a bug-report button in the top-left and a translucent bottom-right
 * panel for frame rate, memory and turn information. Layout creates the nodes once and adds them
 * again each time it runs. Each update, UpdateFPS averages the per-frame rates over half-second
 * windows of real time, then writes the label text and colours it. AnchorBugButtonOther lets other
 * screens move the button, and ShowFPS adds or removes the panel.
 */
using System;
using UnityEngine;

public class FPageDebug : FUIPage
{
    protected FUIButton mBugButton;

    protected FNode mFPSDisplay;
    protected FLabel mFPSText;
    protected FSlicedSprite mFPSBackground;
    protected float updateInterval = 0.5f;
    protected float accum = 0; // FPS accumulated over the interval
    protected int frames = 0; // Frames drawn over the interval
    protected float timeleft; // Left time for current interval
    /// <summary>
    /// Real time at the previous update, used to get each frame's duration.
    /// </summary>
    protected float lastTime = 0;

    protected bool mBugButtonAnchorGame;

    public FPageDebug(string name) : base(name)
    {
    }

    public override void Initialize()
    {
        base.Initialize();
        LayoutStyle = FNode.LayoutStyles.Position;
        CheckLayout();
    }

    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        if (mBugButton == null)
        {
            mBugButton = new FUIButton("Bug");
            mBugButton.SetBackground("ButtonConfirm.png", 72, 72);
            mBugButton.SetForeground("Debug.png", 42, 42);
            mBugButton.HandleRelease += HandleBugButton;
        }

        // Every Layout puts the button back at the game anchor, even if AnchorBugButtonOther had
        // moved it.
        AnchorBugButtonGame();
        AddChild(mBugButton);

        if (mFPSDisplay == null)
        {
            mFPSDisplay = new FNode();
        }
        mFPSDisplay.AddSimpleConstraintX(128, null, Sides.Right, Sides.Right, 0.0f, ScaleControls.Scale);
        mFPSDisplay.AddSimpleConstraintY(96, null, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.Scale);
        AddChild(mFPSDisplay);

        if (mFPSBackground == null)
        {
            mFPSBackground = new FSlicedSprite("WhiteSquare.png");
            mFPSBackground.Color = new Color(0, 0, 0, 0.5f);
        }
        mFPSBackground.AddSimpleConstraintX(128, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        mFPSBackground.AddSimpleConstraintY(96, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
        mFPSDisplay.AddChild(mFPSBackground);

        if (mFPSText == null) {
            mFPSText = new FLabel("DimboBody", "FPS <>");
            mFPSText.PointSize = 24;
            mFPSText.Justify(Sides.Right, Sides.Middle);
        }
        mFPSText.AddSimpleConstraintX(128, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        mFPSText.AddSimpleConstraintY(96, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
        mFPSDisplay.AddChild(mFPSText);

        FFPSGraph.PageDebugInit(this);

        ResizeChildren();
    }

    protected void AnchorBugButtonGame()
    {
        mBugButton.AddSimpleConstraintX(48, null, Sides.Left, Sides.Left, 1);
        mBugButton.AddSimpleConstraintY(48, null, Sides.Top, Sides.Top, -80);
        mBugButtonAnchorGame = true;
    }

    public void AnchorBugButtonOther()
    {
        if (mBugButton == null)
        {
            return;
        }

        // Uses -8 by default and -98 while the meta map page is on, placing the button lower.
        float yPosition = -8;
        if (FApp.HUD.PageMetaMap.On)
        {
            yPosition = -98;
        }

        mBugButton.AddSimpleConstraintX(48, null, Sides.Left, Sides.Left, 8);
        mBugButton.AddSimpleConstraintY(48, null, Sides.Top, Sides.Top, yPosition);
        mBugButtonAnchorGame = false;
        // Called outside Layout, so the new constraint is applied right away.
        mBugButton.HandleResize();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Restarts the window and the clock so the first delta does not include the time the page
        // spent off stage.
        timeleft = updateInterval;
		lastTime = Time.realtimeSinceStartup;
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        UpdateFPS();
    }

    protected void UpdateFPS()
    {
        if (mFPSText == null)
        {
            return;
        }

        float  deltaTime = Time.realtimeSinceStartup - lastTime;
		lastTime = Time.realtimeSinceStartup;

        timeleft -= deltaTime;
        // Averages the rate of each frame rather than dividing frames by time: frames of 0.01 s
        // and 0.03 s give (100 + 33.3)/2 ≈ 66.7, not 2/0.04 = 50.
        accum += (1.0f / deltaTime);
        frames++;
         
        // Interval finished
        if (timeleft <= 0.0)
        {
            float fps = accum / frames;
            // 1048576 is 1024*1024, which converts bytes to megabytes.
            float m = (float)FMemDebug.GetMemUsage() / 1048576.0f; // toMB
            string format = String.Empty;
            if (FApp.World != null && FApp.World.TurnPlayer != null)
            {
                format += "Turn: " + FApp.World.TurnPlayer.Name + "\nRound: " + FApp.World.NumberRounds;
            }
            // Memory is shown only when the reported usage is positive.
            if(m > 0)
            {
                format += "\n" + System.String.Format("{0:F2} ({1:F1}MB)", fps, m);
            }
            else
            {
                format += "\n" + System.String.Format("{0:F2}", fps);
            }
            mFPSText.Text = format;

            // Under 10 fps the label is red, under 30 yellow, otherwise green.
            if (fps < 10)
            {
                mFPSText.Color = Color.red;
            }
            else if (fps < 30)
            {
                mFPSText.Color = Color.yellow;
            }
            else
            {
                mFPSText.Color = Color.green;
            }
            // reset
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }

    public void ShowFPS(bool v)
    {
        // Does nothing until Layout has created the label.
        if (mFPSText == null)
        {
            return;
        }

        if (mFPSDisplay != null)
        {
            if (v)
            {
                AddChild(mFPSDisplay);
                mFPSDisplay.HandleResize();
            }
            else
            {
                RemoveChild(mFPSDisplay);
            }
        }
    }

    protected void HandleBugButton(FUIButton button, FTouch touch)
    {
        FPluginRelay.ReportBug();
    }
}
