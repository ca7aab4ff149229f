/*
 * Tests record each fired event as a tag in a shared list and compare the space-joined tags in
 * firing order. Collision and trigger displays get the engine's contact messages sent directly,
 * with the target name set first. The text display is checked on TextMesh, UI Text and TextMeshPro
 * at once. The parameter display reads from a ParamDictionary in the scene.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Wormhole;
using Xunit;

/// <summary>Displays that turn collisions and triggers into events, and values into text.</summary>
public class DisplayContactTextTests : SceneTest
{
    /// <summary>
    /// Shared by every Watch listener in a test and cleared by hand before a second display is
    /// watched.
    /// </summary>
    readonly List<string> got = new List<string>();

    void Watch(UnityEvent e, string tag) => e.AddListener(() => got.Add(tag));

    string Got() => string.Join(" ", got);

    DispObjEnterToEvent TriggerArea()
    {
        var area = Make<DispObjEnterToEvent>("area");
        Watch(area.enterEvent, "enter");
        Watch(area.stayEvent, "stay");
        Watch(area.exitEvent, "exit");
        Watch(area.enterWronrEvent, "enterWrong");
        Watch(area.stayWrongEvent, "stayWrong");
        Watch(area.exitWronrEvent, "exitWrong");
        return area;
    }

    [Fact]
    public void CollisionsAndTriggersFireTheEventOfTheNamedObjectAndTheWrongEventOfAnother()
    {
        Collider ball = Make<Collider>("ball"), rock = Make<Collider>("rock");
        var goal = Make<DispObjCollisionToEvent>("goal");
        // The collision display adds its own Rigidbody, which the asserted check confirms.
        Assert.NotNull(goal.GetComponent<Rigidbody>());
        Watch(goal.collisionEnterEvent, "enter");
        Watch(goal.stayEvent, "stay");
        Watch(goal.stayWrongEvent, "stayWrong");
        Watch(goal.collisionExitEvent, "exit");
        Watch(goal.collisionEnterWrongEvent, "enterWrong");
        Watch(goal.collisionExitWrongEvent, "exitWrong");
        // Only "ball" is the target, so ball contacts fire the plain events and rock contacts fire
        // the Wrong variants.
        goal.SendMessage("SetTargetObjs", "ball");
        goal.SendMessage("OnCollisionEnter", new Collision(ball));
        goal.SendMessage("OnCollisionEnter", new Collision(rock));
        goal.SendMessage("OnCollisionStay", new Collision(ball));
        goal.SendMessage("OnCollisionStay", new Collision(rock));
        goal.SendMessage("OnCollisionExit", new Collision(ball));
        // After the target switches to "rock", an exit by ball counts as wrong.
        goal.SendMessage("SetTargetObjs", "rock");
        goal.SendMessage("OnCollisionExit", new Collision(ball));
        Assert.Equal("enter enterWrong stay stayWrong exit exitWrong", Got());

        got.Clear();
        var area = TriggerArea();
        // The target is chosen by the object itself, not by a name string. The loop sends each
        // message first for rock, then for ball, giving right/wrong pairs in order.
        area.SendMessage("SetTargetObjsByGameObject", rock.gameObject);
        foreach (string message in new[] { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" })
        {
            area.SendMessage(message, rock);
            area.SendMessage(message, ball);
        }
        Assert.Equal("enter enterWrong stay stayWrong exit exitWrong", Got());
    }

    /// <summary>
    /// A listed name fires enter and an unlisted one fires enterWrong. An empty list fires nothing
    /// and only logs the asserted message.
    /// </summary>
    [Theory]
    [InlineData(new[] { "ball", "rock" }, "rock", "enter")]
    [InlineData(new[] { "ball", "rock" }, "tree", "enterWrong")]
    [InlineData(new string[0], "ball", "")]
    public void ANameInTheListFiresOnceAndAnEmptyListOnlyLogs(string[] names, string other, string expected)
    {
        var area = TriggerArea();
        area.targetObjsNames = names;
        area.SendMessage("OnTriggerEnter", Make<Collider>(other));
        Assert.Equal(expected, Got());
        Assert.Equal(names.Length == 0, Logged("未设置触发目标物体的名字的列表"));
    }

    [Fact]
    public void StringsAreCutFloatsRoundedAndIntsShownOnEveryTextTarget()
    {
        var disp = Make<DispStringIntFloatToTextComponent>("disp");
        disp.targetTextMesh = Make<TextMesh>("mesh");
        disp.targetUIText = Make<Text>("ui");
        disp.targetTMPText = Make<TextMeshPro>("tmp");
        // JsonUtility writes the serialized fields by name: strings cut to 5 characters, floats
        // rounded to 3 decimals, so 3.14159 shows as "3.142".
        JsonUtility.FromJsonOverwrite("{\"stringMaxLength\":5,\"floatLength\":3}", disp);
        string[] Texts() => new[] { disp.targetTextMesh.text, disp.targetUIText.text, disp.targetTMPText.text };

        disp.SendMessage("ShowString", "abcdefgh");
        Assert.Equal(new[] { "abcde", "abcde", "abcde" }, Texts());
        disp.SendMessage("ShowFloat", 3.14159f);
        Assert.Equal(new[] { "3.142", "3.142", "3.142" }, Texts());
        disp.SendMessage("ShowInt", 42);
        Assert.Equal(new[] { "42", "42", "42" }, Texts());
    }

    /// <summary>
    /// A maximum of 0 leaves the string whole, as does 9, which is longer than the string; only 3
    /// cuts it.
    /// </summary>
    [Theory]
    [InlineData(0, "abcdefgh")]
    [InlineData(9, "abcdefgh")]
    [InlineData(3, "abc")]
    public void OnlyAPositiveMaximumShorterThanTheStringCutsIt(int max, string expected)
    {
        var disp = Make<DispStringIntFloatToTextComponent>("disp");
        disp.targetTMPText = Make<TextMeshProUGUI>("tmp");
        disp.stringMaxLength = max;
        disp.ShowString("abcdefgh");
        Assert.Equal(expected, disp.targetTMPText.text);
    }

    [Fact]
    public void ParamDictionaryEntryIsShownOnceOrEveryFrameAndAnEmptyOneKeepsTheText()
    {
        var dic = Make<ParamDictionary>("params");
        var disp = Make<DispParamDicItemToTextComponent>("disp");
        disp.targetParamKey = "score";
        disp.targetUIText = Make<Text>("ui");
        // An entry is recorded as key and value split by "|", so "score|12" stores "12" under
        // "score".
        dic.RecordParam("score|12");
        disp.SendMessage("Show");
        Assert.Equal("12", disp.targetUIText.text);

        dic.RecordParam("score|13");
        // With update off, a new value is not shown until the next Show.
        EngineLoop.Frame();
        Assert.Equal("12", disp.targetUIText.text);
        disp.update = true;
        EngineLoop.Frame();
        Assert.Equal("13", disp.targetUIText.text);
        // An empty value leaves the last shown text in place.
        dic.RecordParam("score|");
        EngineLoop.Frame();
        Assert.Equal("13", disp.targetUIText.text);

        // Once the dictionary object is gone, Show logs the asserted message instead of reading.
        Object.DestroyImmediate(dic.gameObject);
        disp.SendMessage("Show");
        Assert.True(Logged("参数字典（ParamDictionary）尚未创建"));
    }
}
