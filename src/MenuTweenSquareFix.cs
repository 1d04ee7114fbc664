/*
 * On screens with aspect 1.5 or less (4:3 is 1.33), scales this object to 1.2 and rewrites the y
 * endpoints of its TweenPosition components by tween group, using doubled values in HD. It needs a
 * Camera on this object or a parent.
 */
using UnityEngine;

public class MenuTweenSquareFix : MonoBehaviour {

    void Awake()
    {
        if (GetComponentInParent<Camera>().aspect <= 1.5f)
        {
            transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            TweenPosition[] tps = GetComponents<TweenPosition>();
            // Group 0 gets both ends, group 4 only its start, group 1 only its start, groups 2 and
            // 3 only their end.
            foreach (TweenPosition tp in tps)
            {
                if (tp.tweenGroup == 1)
                    tp.from.y = AMTools.isHD ? 1624 : 812;

                if (tp.tweenGroup == 2 || tp.tweenGroup == 3)
                    tp.to.y = AMTools.isHD ? 48 : 24;

                if (tp.tweenGroup == 0 || tp.tweenGroup == 4)
                {
                    tp.from.y = AMTools.isHD ? 48 : 24;
                    if (tp.tweenGroup == 0)
                        tp.to.y = AMTools.isHD ? 1624 : 812;
                }

            }
        }
    }

}
