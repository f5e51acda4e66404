/*
 * Animates a loading ellipsis on a label, changing it once per second through blank, one, two and
 * three dots.
 */
using UnityEngine;

[RequireComponent(typeof (UILabel))]
public class UILabelDot : MonoBehaviour
{
    public UILabel labelDot;
    private float mDuration;

    private int
        mTimes;

    private void Awake()
    {
        // mTimes starts at 0, so this first call moves it to 1 and the label shows one dot.
        RefreshText();
    }


    private void Update()
    {
        mDuration += Time.deltaTime;
        if (mDuration >= 1)
        {
            // Resetting to 0 drops any excess beyond one second, so a 1.02 s total still gives
            // exactly one step.
            mDuration = 0;
            RefreshText();
        }
    }

    private void RefreshText()
    {
        // Wraps 3 back to 0: (3 + 1) % 4 is 0, which shows the blank text.
        mTimes = (mTimes + 1)%4;
        switch (mTimes)
        {
            case 0:
                labelDot.text = "   ";
                break;
            case 1:
                labelDot.text = ".  ";
                break;
            case 2:
                labelDot.text = ".. ";
                break;
            case 3:
                labelDot.text = "...";
                break;
        }
    }
}
