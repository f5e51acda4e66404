/*
 * Lays out a string with inline markup as rows of child labels and sprites that wrap at the host
 * label's width. SetHtmlText runs the pipeline in order: Clear removes the previous children,
 * Analyze splits the string into text, sprite and line-break elements, CreateAll builds child
 * objects while tracking an x cursor and the current row, and Sort sets y positions once every row
 * height is known. A line break is written <-ret-> or as a newline, and a sprite as <-img=name->,
 * looked up in the atlases passed in. Awake caches the label's font size, spacing, width and
 * depth, which all later layout depends on.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.UICommon
{

    [RequireComponent(typeof(UILabel))]
    public class UIRichLabel : MonoBehaviour
    {

        /// <summary>
        /// Atlases searched in order for sprite names; SetHtmlText sets this before any sprite is
        /// created.
        /// </summary>
        private UIAtlas[] _uiAtlas;

        /// <summary>
        /// Inactive clone of this object, with this component removed, used as the prototype for
        /// each text piece.
        /// </summary>
        private GameObject _labelTemplate = null;
        /// <summary>
        /// Children draw one level above the host label.
        /// </summary>
        private int _depth;

        //Label height
        private int _labelHeight;
        //horizontal spacing
        private int _labelSpacingX;
        //vertical spacing
        private int _labelSpacingY;

        private int _lineHeight;
        private int _lineWidth;

        /// <summary>
        /// The x cursor within the current row, reset to 0 whenever a new row starts.
        /// </summary>
        private float _seekPositionX;

        /// <summary>
        /// Parsed elements in input order, then the rows of placed objects; SetHtmlText rebuilds
        /// both on every call.
        /// </summary>
        private List<RichElement> _listElements = new List<RichElement>();
        private List<RichLayoutLine> _listLines = new List<RichLayoutLine>();

        /// <summary>
        /// Forces the host label to clamp its content and pivot at top-left, so child positions
        /// measured from its top-left corner line up with it.
        /// </summary>
        private void Awake()
        {
            UILabel label = gameObject.GetComponent<UILabel>();

            label.overflowMethod = UILabel.Overflow.ClampContent;

            label.pivot = UIWidget.Pivot.TopLeft;

            _depth = label.depth + 1;

            _labelHeight = label.fontSize;

            _labelSpacingX = label.spacingX;
            _labelSpacingY = label.spacingY;

            _lineWidth = label.width;
        }

        private void NewLine()
        {
            RichLayoutLine line = new RichLayoutLine();

            line.maxHeight = 0;

            _listLines.Add(line);
        }

        /// <summary>
        /// Records an object in the last row. The row height is the largest of the font size and
        /// any sprite heights in that row, so font size 20 with a 32-high sprite gives 32.
        /// </summary>
        private void AddGameObjectToCurrentLine(float posX, GameObject go, EnumElementType eType)
        {
            RichLayoutLine line = _listLines[_listLines.Count - 1];

            RichLayout layout = new RichLayout();

            layout.eType = eType;
            layout.go = go;
            layout.posX = posX;

            line.listLayouts.Add(layout);

            int lineHeight = _labelHeight;

            if (eType == EnumElementType.eSprite)
            {
                UISprite spr = go.GetComponent<UISprite>();
                if (null != spr)
                    lineHeight = Mathf.Max(lineHeight, spr.height);
            }

            line.maxHeight = Mathf.Max(lineHeight, line.maxHeight);
        }

        /// <summary>
        /// The template is cloned from this object only on first use, so it copies the host label's
        /// settings and any collider. It is inactive, and ClearChildren collects only active
        /// descendants, so the template survives each clear while every earlier piece is destroyed.
        /// </summary>
        public void Clear()
        {
            if (_labelTemplate == null)
            {
                //first use
                _labelTemplate = GameObject.Instantiate(gameObject) as GameObject;

                _labelTemplate.name = "label_template";

                Object.Destroy(_labelTemplate.GetComponent<UIRichLabel>());

                _labelTemplate.SetActive(false);
                _labelTemplate.transform.parent = transform;
            }

            _seekPositionX = 0;

            _listElements.Clear();
            _listLines.Clear();

            ClearChildren(gameObject);
        }

        private void ClearChildren(GameObject go)
        {
            Transform[] transforms = go.GetComponentsInChildren<Transform>(false);

            foreach (Transform t in transforms)
            {
                if (t.gameObject != go)
                {
                    NGUITools.Destroy(t.gameObject);
                }
            }
        }


        /// <summary>
        /// One parsed item: text, a sprite name, or a line break with no info.
        /// </summary>
        private class RichElement
        {
            public string info;
            public EnumElementType eType;
        }

        /// <summary>
        /// An object placed in a row with its x; Sort assigns y later.
        /// </summary>
        private class RichLayout
        {
            public float posX;
            public GameObject go;
            public EnumElementType eType;
        }

        private class RichLayoutLine
        {
            public List<RichLayout> listLayouts = new List<RichLayout>();
            public int maxHeight = 0;
        }

        private void AddTextElement(string text)
        {
            RichElement ele = new RichElement();
            ele.info = text;
            ele.eType = EnumElementType.eText;
            _listElements.Add(ele);
        }

        /// <summary>
        /// command has been in form of <- ->
        /// </summary>
        /// <param name="command"></param>
        private void ParseCommand(string command)
        {
            // Any command that contains ret anywhere is taken as a line break before = is checked.
            // A command with = after its first character is split at the first =; only the key img
            // makes a sprite, and any other key keeps the whole command as literal text. A command
            // without such an = is dropped.
            if (string.IsNullOrEmpty(command))
                return;

            //new line
            int index = command.IndexOf("ret");
            if (0 <= index)
            {
                AddNewLineElement();
                return;
            }

            //parse command
            if (0 < command.IndexOf("="))
            {
                string cmd, str;
                SplitString(command, "=", out cmd, out str);

                switch (cmd)
                {
                    case "img":
                        AddSpriteElement(str);
                        break;
                    default:
                        AddTextElement(command);
                        break;
                }
            }

        }

        private void AddNewLineElement()
        {
            RichElement ele = new RichElement();
            ele.eType = EnumElementType.eNewLine;
            _listElements.Add(ele);
        }

        private void AddSpriteElement(string info)
        {
            RichElement ele = new RichElement();
            ele.info = info;
            ele.eType = EnumElementType.eSprite;
            _listElements.Add(ele);
        }

        /// <summary>
        /// Walks the string, taking off the text before each &lt;- and then the command up to the
        /// next -&gt;. Hi&lt;-img=coin-&gt;5 yields text Hi, sprite coin and text 5. If -&gt; is
        /// missing or begins within the first three characters, as in &lt;-&gt; or &lt;--&gt;, the
        /// rest is kept as text and parsing stops.
        /// </summary>
        private void Analyze(string str)
        {
            // Newlines become the same command as <-ret->, so both break rows the same way.
            str = str.Replace("\n", "<-ret->");

            //<- Command ->
            int index = -1;
            int rindex = -1;

            while (str.Length > 0)
            {
                index = str.IndexOf("<-");

                if (index < 0)
                {
                    AddTextElement(str);
                    break;
                }
                else if (index > 0)
                {
                    AddTextElement(str.Substring(0, index));
                    str = str.Remove(0, index);
                }

                rindex = str.IndexOf("->");

                if (rindex <= 2)
                {
                    AddTextElement(str);
                    break;
                }

                //<- Command ->
                string str1 = str.Substring(2, rindex - 2);

                ParseCommand(str1);

                //remove <- Command ->
                str = str.Remove(0, rindex + 2);
            }

        }

        /// <summary>
        /// Splits at the first occurrence; the separator must be present, which ParseCommand checks
        /// first.
        /// </summary>
        private void SplitString(string src, string splitString, out string oleft, out string oright)
        {
            int index = src.IndexOf(splitString);

            oleft = src.Substring(0, index);
            oright = src.Substring(index + splitString.Length, src.Length - (index + splitString.Length));
        }


        /// <summary>
        /// A one-line label cloned from the template, so it inherits font and style; ResizeHeight
        /// lets its height follow its text.
        /// </summary>
        private GameObject CreateLabel()
        {

            GameObject go = NGUITools.AddChild(this.gameObject, _labelTemplate);

            Object.Destroy(go.GetComponent<UIRichLabel>());

            go.name = "Label";

            UILabel label = go.GetComponent<UILabel>();

            label.depth = _depth;
            label.overflowMethod = UILabel.Overflow.ResizeHeight;
            label.maxLineCount = 1;

            go.SetActive(true);

            return go;
        }

        /// <summary>
        /// Gives the label only the width left in the row, lets NGUI fit what it can on one line,
        /// and keeps just that part as the label text. With a line width of 300 and the cursor at
        /// 120, this piece gets 180. The part that did not fit starts a new row at x 0 and is laid
        /// out recursively.
        /// </summary>
        private void CreateTextLabel(string str)
        {

            GameObject go = CreateLabel();

            UILabel label = go.GetComponent<UILabel>();
            label.width = (int)(_lineWidth - _seekPositionX);

            label.text = str;

            string strProcessedText = label.processedText;

            label.text = strProcessedText;

            BoxCollider collider = go.GetComponent<BoxCollider>();

            if (null != collider)
            {
                // With the top-left pivot, the collider centre sits half the printed size to the
                // right of and below the origin.
                collider.center = new Vector3(label.printedSize.x / 2, -label.printedSize.y / 2);
                collider.size = new Vector3(label.printedSize.x, label.printedSize.y);
            }

            AddGameObjectToCurrentLine(_seekPositionX, go, EnumElementType.eText);

            _seekPositionX += label.printedSize.x + _labelSpacingX;

            // Removes the fitted prefix by its length, leaving the overflow for the next row.
            str = str.Remove(0, strProcessedText.Length);

            if (str.Length >= 1)
            {
                NewLine();
                _seekPositionX = 0;
                CreateTextLabel(str);
            }
        }

        /// <summary>
        /// Takes the first atlas that has the name; an empty or unknown name clears and disables
        /// the sprite. bReset sizes the sprite to its size in the atlas.
        /// </summary>
        private void SetSprite(UISprite sprite, string spriteName, bool bReset)
        {
            if (sprite == null)
                return;

            if (string.IsNullOrEmpty(spriteName))
            {
                sprite.spriteName = "";
                sprite.enabled = false;
                return;
            }

            UISpriteData sd = null;
            UIAtlas atlas = null;
            for (int i = 0; i < _uiAtlas.Length; i++)
            {
                atlas = _uiAtlas[i];

                if (atlas == null)
                    continue;

                sd = atlas.GetSprite(spriteName);

                if (null != sd)
                {
                    break;
                }
            }
            if (sd == null)
            {
                sprite.spriteName = "";
                sprite.enabled = false;
                return;
            }

            sprite.atlas = atlas;
            sprite.spriteName = spriteName;
            sprite.enabled = true;

            if (bReset)
            {
                sprite.width = sd.width;
                sprite.height = sd.height;
            }
        }

        /// <summary>
        /// Sprites pivot at bottom-left so that Sort can align their base with the text row. A
        /// sprite that would overflow the row, such as one 32 wide at cursor 280 of 300, moves to a
        /// new row first.
        /// </summary>
        private void CreateSprite(string str)
        {
            GameObject go = NGUITools.AddChild(this.gameObject);
            go.name = "Sprite";

            UISprite sc = go.AddComponent<UISprite>();
            sc.depth = _depth;
            sc.pivot = UIWidget.Pivot.BottomLeft;

            SetSprite(sc, str, true);

            if (_seekPositionX + sc.width > _lineWidth)
            {
                _seekPositionX = 0;
                NewLine();
            }

            AddGameObjectToCurrentLine(_seekPositionX, go, EnumElementType.eSprite);

            _seekPositionX += sc.width + _labelSpacingX;
        }


        /// <summary>
        /// Opens the first row before placing anything, so AddGameObjectToCurrentLine always has a
        /// row to append to. Elements with empty info are skipped.
        /// </summary>
        private void CreateAll()
        {
            NewLine();

            for (int i = 0; i < _listElements.Count; i++)
            {
                RichElement e = _listElements[i];
                switch (e.eType)
                {
                    case EnumElementType.eNewLine:
                        _seekPositionX = 0;
                        NewLine();
                        break;
                    case EnumElementType.eText:
                        if (!string.IsNullOrEmpty(e.info))
                        {
                            CreateTextLabel(e.info);
                        }
                        break;
                    case EnumElementType.eSprite:
                        if (!string.IsNullOrEmpty(e.info))
                        {
                            CreateSprite(e.info);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Assigns y from the top down. Row 0 starts at 0 and moves down only by how much its
        /// height exceeds the font size; each later row moves down by its own height plus the
        /// vertical spacing. Text goes at the row y and sprites one font height lower. With font 20
        /// and spacing 4, a row 0 holding a 32-high sprite gets y -12, so its text tops at -12 and
        /// the sprite spans -32 to 0; a text-only row 1 then tops at -36.
        /// </summary>
        private void Sort()
        {
            float yPos = 0;

            for (int i = 0; i < _listLines.Count; i++)
            {
                if (i == 0)
                {
                    if (_listLines[i].maxHeight > _labelHeight)
                    {
                        yPos -= (_listLines[i].maxHeight - _labelHeight);
                    }
                }
                else
                {
                    yPos -= (_listLines[i].maxHeight + _labelSpacingY);
                }

                foreach (RichLayout layout in _listLines[i].listLayouts)
                {
                    // Text pieces carry a UILabel rather than a UISprite, so this check tells the
                    // two apart.
                    bool bSprite = null != layout.go.GetComponent<UISprite>();

                    float yPosTemp = yPos;

                    if (bSprite)
                    {
                        yPosTemp -= _labelHeight;
                    }

                    layout.go.transform.localPosition = new Vector3(layout.posX, yPosTemp);
                }
            }
        }

        /// <summary>
        /// Empty content returns before Clear, leaving any previous layout in place.
        /// </summary>
        public void SetHtmlText(string content, UIAtlas[] atlas)
        {
            if (string.IsNullOrEmpty(content))
                return;

            _uiAtlas = atlas;

            Clear();
            Analyze(content);
            CreateAll();
            Sort();
        }

        private enum EnumElementType
        {
            eInvalid,
            eText,
            eSprite,
            eNewLine
        }
    }
}
