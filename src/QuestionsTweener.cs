/*
 * Classe permettant de tweener les questions (sdane particulier)
 * TweenPosition
 */

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The static fields carry the current child, its tween, its label and the direction between Tween
/// and EffectiveTween. Each public method resets i to 0 before walking the children of the parent
/// it is given.
/// </summary>
public static class QuestionsTweener
{
    private static TweenPosition questionTween;
    private static Vector3 questionFrom;
    private static Vector3 questionTo;
    private static Transform transform;

    private static int i = 0;
    private static Vector3 directionTemp;
    private static UILabel label;

    /// <summary>
    /// Walks every direct child in order, setting transform and directionTemp before each
    /// EffectiveTween call, since that method reads them.
    /// </summary>
    public static void Tween(Transform parentQuestion, Vector3 direction)
    {
        i = 0;
        directionTemp = direction;

        // récupère en boucle
        while ((i < parentQuestion.childCount))
        {
            transform = parentQuestion.GetChild(i);
            EffectiveTween();
            i++;
        }
    }

    private static void EffectiveTween()
    {
        // MISE EN PLACE DE LA LETTRE
        questionTween = transform.GetComponent<TweenPosition>();
        questionFrom = transform.localPosition;
        // The target is the start plus direction, e.g. from (-300,0,0) with direction (300,0,0)
        // gives (0,0,0), a child moving into the centre.
        questionTo = questionFrom + directionTemp;

        questionTween.from = questionFrom;
        questionTween.to = questionTo;

        label = transform.GetComponent<UILabel>();

        // mise en place du tween
        if (Mathf.Approximately(questionFrom.x, 0) ||
            Mathf.Approximately(questionTo.x, 0))
        {
            // Runs when the child starts or ends at x≈0: its label is shown and the position tween
            // replays from the start.
            if (!label.enabled)
            {
                label.enabled = true;
            }
            questionTween.ResetToBeginning();
            questionTween.PlayForward();

            // si on reverse on ajoute l'event pour rotation
            if (questionTween.GetComponent<QuestionProperty>().reversed)
            {
                // For a reversed question, both resets are queued before both plays, so rotation
                // and scale restart from their start when the move ends.
                EventDelegate newEvent = new EventDelegate();
                EventDelegate newEventBack = new EventDelegate();

                newEventBack.Set(questionTween.GetComponent<TweenRotation>(), "ResetToBeginning");
                newEvent.Set(questionTween.GetComponent<TweenRotation>(), "PlayForward");

                EventDelegate newEvent2 = new EventDelegate();
                EventDelegate newEventBack2 = new EventDelegate();

                newEventBack2.Set(questionTween.GetComponent<TweenScale>(), "ResetToBeginning");
                newEvent2.Set(questionTween.GetComponent<TweenScale>(), "PlayForward");

                List<EventDelegate> events = new List<EventDelegate> { newEventBack, newEventBack2, newEvent, newEvent2 };

                questionTween.onFinished.AddRange(events);
            }
            else
            {
                // A non-reversed question drops every delegate from onFinished.
                questionTween.onFinished.RemoveRange(0, questionTween.onFinished.Count);
            }
        }
        else if (transform.localPosition.x <= 0)
        {
            // A child off centre at x ≤ 0 is hidden and jumped to its target without tweening.
            if (label.enabled)
            {
                label.enabled = false;
            }
            transform.localPosition = questionTo;
        }
        else
        {
            if (label.enabled)
            {
                // A child right of centre is only hidden; its position is left as is.
                label.enabled = false;
            }
        }
    }

    /// <summary>
    /// Shows a child only at exactly x == 0, unlike the approximate test in EffectiveTween, and
    /// hides every other child.
    /// </summary>
    public static void InitQuestionsState(Transform parentQuestion)
    {
        i = 0;

        while ((i < parentQuestion.childCount))
        {
            transform = parentQuestion.GetChild(i);

            label = transform.GetComponent<UILabel>();
            // mise en place du tween
            if (transform.localPosition.x == 0)
            {
                if (!label.enabled)
                {
                    label.enabled = true;
                }
            }
            else if (transform.localPosition.x < 0)
            {
                if (label.enabled)
                {
                    label.enabled = false;
                }
            }
            else
            {
                if (label.enabled)
                {
                    label.enabled = false;
                }
            }
            i++;
        }
    }
}
