/*
 * Searches, one step at a time, for a taxi route that takes one Airplane from a start road and
 * index to an end road and index. The constructor seeds partial routes from the start road's
 * crossings that lie in a direction the airplane can go. Each Step takes one route round-robin. It
 * either completes the route on end_road, when the airplane's via roads are covered, or expands it
 * into child routes and discards it. Routes longer than the best are pruned. Once only the best
 * remains, its crossings become points in the airplane's _route; if no route remains, the airplane
 * waits. It needs Road.crosses and their pairs already built.
 */
using System.Collections.Generic;
using UnityEngine;

public class Router
{
    /// <summary>
    /// crosses holds each hop's pair record, so the last entry's thisroad is the road currently
    /// driven. len is the weighted distance so far. alloweddir 0 allows either way along that road,
    /// 1 only indices up to the entry, and 2 only indices from it.
    /// </summary>
    public class route_t
    {
        public List<Road.Cross_t> crosses;
        public float len;
        public int alloweddir = 0;
        public bool found;
        public bool alive;
    }

    /// <summary>
    /// Caps the number of hops a route may grow to in StartTrack.
    /// </summary>
    public static int MAX_CROSSES_IN_TRACK = 9;
    public static int MAX_SIMULTAN_ROUTE = 350000;
    
    List<route_t> route;
    public int routecnt;
    /// <summary>
    /// Round-robin cursor into route, advanced once per Step.
    /// </summary>
    private int _optcnt;
    Airplane ap;

    Road str_road;
    int str_idx;
    Road end_road;
    int end_idx;

    public route_t best;
    public bool finished;
    /// <summary>
    /// Distance on roads named in the airplane's _via is multiplied by 0.1, which favours them.
    /// Runway distance outside via is multiplied by 5.
    /// </summary>
    public static float RUNWAY_WEIGHT = 5f;
    public static float VIA_WEIGHT = 0.1f;

    /// <summary>
    /// Two passes: one toward lower indices, one toward higher. Each checks whether the point one
    /// step back or forward from str_idx is within 120 degrees of the airplane's _rot, or whether
    /// the road is terminal. It then seeds every crossing on that side of str_idx, plus any
    /// crossing within 20 feet of the airplane. A crossing qualifying in both passes, such as one
    /// at str_idx, is seeded twice.
    /// </summary>
    public Router(Road istr_road, int istr_idx, Road iend_road, int iend_idx, Airplane a)
    {
        ap = a;
        str_idx = istr_idx;
        str_road = istr_road;
        end_idx = iend_idx;
        end_road = iend_road;
        best = null;
        finished = false;
        routecnt = 0;
        route = new List<route_t>();

        Road r;
        int t;
        float _dir;

        r = str_road;
        t = str_idx;
        if (t > 0) t--;
        _dir = TM.CalcDir(ap._pos, r.points[t]);
        if (FMath.Abs(TM.DeltaAngle(_dir, ap._rot)) < 120f || r.type == Road.ROAD_TYPE.RT_TERMINAL)
        {

            for (int i = 0; i < str_road.crosses.Count; i++)
            {
                if (str_road.crosses[i].thisidx <= str_idx || TM.dxy(str_road.crosses[i].contact, ap._pos) < TM.feetToPx(20))
                {
                    StartTrack(null, str_road.crosses[i], 0);
                }
            }
        }


        r = str_road;
        t = str_idx;
        if (t < r.points.Count - 1) t++;
        _dir = TM.CalcDir(ap._pos, r.points[t]);
        if (FMath.Abs(TM.DeltaAngle(_dir, ap._rot)) < 120f || r.type == Road.ROAD_TYPE.RT_TERMINAL)
        {

            for (int i = 0; i < str_road.crosses.Count; i++)
            {
                if (str_road.crosses[i].thisidx >= str_idx || TM.dxy(str_road.crosses[i].contact, ap._pos) < TM.feetToPx(20))
                {
                    StartTrack(null, str_road.crosses[i], 0);
                }
            }
        }
    }

    /// <summary>
    /// Sums pdist along cross.thisroad from curridx to the crossing's segment. Going up, it runs
    /// from curridx through thisidx: curridx 2 and thisidx 5 add pdist[2..5]. Going down, it runs
    /// from thisidx-1, clamped at 0, to curridx-1: curridx 7 and thisidx 3 add pdist[2..6]. The sum
    /// is then weighted.
    /// </summary>
    float getCrossDist(Road.Cross_t cross, int curridx)
    { 
        float ret = 0;

        int idx_start = curridx;
        int idx_end = cross.thisidx + 1;

        if (idx_end >= cross.thisroad.pdist.Count)
        {
            idx_end -= 1;
        }

        if (curridx > cross.thisidx)
        {
            idx_start = cross.thisidx - 1;
            if (idx_start < 0) idx_start = 0;
            idx_end = curridx;
        }

        for (int i = idx_start; i < idx_end; i++)
        {
            ret = ret + cross.thisroad.pdist[i];
        }
        if(isInVia(cross.thisroad))
        {
            ret = ret * VIA_WEIGHT;
        }
        else
        if (cross.thisroad.type == Road.ROAD_TYPE.RT_RUNWAY)
        {
            ret = ret * RUNWAY_WEIGHT;
        }
        return ret;
    }

    /// <summary>
    /// Always allocates a new route and registers it. routecnt mirrors route.Count together with
    /// freeRoute.
    /// </summary>
    route_t GetFreeRoute()
    {
        routecnt++;
        route_t rt = new route_t();
        rt.crosses = new List<Road.Cross_t>();
        route.Add(rt);
        return rt;
    }

    /// <summary>
    /// With a parent, the extension is rejected in four cases. The hop cap is reached. Either road
    /// is a terminal other than the start or end road. Unless a road is round, the crossing, its
    /// pair or a road repeats one already used. Or the contact comes near an earlier one. Otherwise
    /// the parent is copied, the distance from its last index is added, and cross.pair is appended.
    /// The parent itself is not changed.
    /// </summary>
    void StartTrack(route_t parent, Road.Cross_t cross, int allowed)
    {
        route_t rt = parent;

        if (rt != null)
        {
            if (rt.crosses.Count >= MAX_CROSSES_IN_TRACK) return;
            if (cross.cross.type == Road.ROAD_TYPE.RT_TERMINAL && cross.cross != end_road && cross.cross != str_road) return;
            if (cross.thisroad.type == Road.ROAD_TYPE.RT_TERMINAL && cross.thisroad != end_road && cross.thisroad != str_road) return;
            if (!cross.cross.roundflag && !cross.thisroad.roundflag)
            {
                for (int n = rt.crosses.Count, i = 0; i < n; i++)
                {
                    Road.Cross_t cr = rt.crosses[i];
                    if (cross == cr) return;
                    if (cross.pair == cr) return;
                    if (cross == cr.pair) return;
                    if (cross.pair == cr.pair) return;
                    if (cross.cross == cr.thisroad) return;
                    if (cross.cross == cr.cross) return;
                    if (cross.thisroad == cr.cross) return;
                }
            }

            // Skips the last two hops, so nothing is compared until a route has three hops. With
            // four hops, indices 0 and 1 are checked.
            for (int n = rt.crosses.Count - 2, i = 0; i < n; i++)
            {
                // Compares against the square of the 20-foot distance in px.
                if (TM.d2xy(ref cross.contact, ref rt.crosses[i].contact) < TM.feetToPx(20) * TM.feetToPx(20)) return;

            }
        }

        rt = GetFreeRoute();
        if (parent != null)
        {
            rt.alive = parent.alive;
            rt.alloweddir = parent.alloweddir;
            for (int i = 0; i < parent.crosses.Count; i++)
            {
                rt.crosses.Add(parent.crosses[i]);
            }
            rt.found = parent.found;
            rt.len = parent.len;
            // The index used is the parent's last thisidx, on the road being left, which is also
            // cross.thisroad.
            rt.len += getCrossDist(cross, parent.crosses[rt.crosses.Count - 1].thisidx);
            rt.crosses.Add(cross.pair);
        }
        else
        {
            rt.found = false;
            rt.len = 0;
            rt.alive = true;
            rt.crosses.Add(cross.pair);
        }
        rt.alloweddir = allowed;
    }

    /// <summary>
    /// Returns how many via names the route misses. A name counts as covered if it matches the
    /// first hop's thisroad or any hop's cross, or the start or end road. Example: via {A, B} with
    /// only A touched returns 1, and Step drops the route at end_road.
    /// </summary>
    int TestVia(route_t r)
    {
        int viacnt = ap._via.Count;
        if (viacnt == 0) return 0;

        int missing = viacnt;
        for (int n = viacnt, i = 0; i < n; i++)
        {
            bool covered = false;
            string rname = ap._via[i].name;

            for (int m = r.crosses.Count, k = 0; k < m && covered == false; k++)
            {
                if (k == 0 && rname == r.crosses[0].thisroad.name) covered = true;
                else
                if (rname == r.crosses[k].cross.name) covered = true;

            }
            if ((rname == str_road.name)) covered = true;
            if ((rname == end_road.name)) covered = true;

            if (covered) missing--;
        }


        return missing;
    }

    /// <summary>
    /// Matches by name, so any road object with a listed name counts.
    /// </summary>
    bool isInVia(Road r)
    {
        int viacnt = ap._via.Count;
        for (int i = 0; i < viacnt; i++)
        {
            if (ap._via[i].name == r.name) return true;
        }
        return false;
    }

    /// <summary>
    /// Removal shifts later entries down, so the round-robin cursor may pass over the entry that
    /// moved until the next lap.
    /// </summary>
    void freeRoute(route_t r)
    {
        route.Remove(r);
        routecnt--;
    }

    public void Step()
    {
        if (finished) return;
        _optcnt++;
        // With an empty list, the cursor is reset to 0 and no route is taken.
        if (_optcnt >= route.Count) _optcnt = 0;
        int curr = _optcnt;
        route_t rt = null;
        if (curr < route.Count)
        {
            rt = route[curr];
        }
        else
        {
            Debug.Log("RT==null");
        }
        if (rt != null)
        {
            // Found and dead routes are left alone. The best route stays in the list, so it still
            // counts toward routecnt.
            if (rt.alive && !rt.found)
            {
                if (best != null && best.len < rt.len)
                {
                    freeRoute(rt);
                }
                else
                {
                    Road.Cross_t c = rt.crosses[rt.crosses.Count - 1];
                    Road r = c.thisroad;
                    int crossCount = r.crosses.Count;

                    // On end_road, the route is accepted only with every via covered. It adds the
                    // distance to end_idx and replaces best unless it is longer, so a tie replaces
                    // best.
                    if (r == end_road)
                    {
                        if (TestVia(rt) <= 0)
                        {
                            rt.len += getCrossDist(c, end_idx);
                            if (best != null && best.len < rt.len)
                            {
                                freeRoute(rt);
                            }
                            else
                            {
                                // Freeing the old best lets routecnt fall to 1 once every other
                                // route has gone.
                                if (best != null) freeRoute(best);
                                best = rt;
                                rt.found = true;
                                return;
                            }
                        }
                        else
                        {
                            freeRoute(rt);
                        }
                    }
                    else
                    {

                        //ищем выезды с конечной на все возможные дороги
                        for (int n = crossCount, i = 0; i < n; i++)
                        {
                            // This first pass queues only the crossings that lead onto end_road,
                            // so those children are added before the others. On one-way taxiways,
                            // RD_FORWARD allows only crossings above the entry index and
                            // RD_BACKWARD only those below. Then alloweddir is applied.
                            Road.Cross_t cr = r.crosses[i];
                            bool _allow = true;
                            if (cr.thisroad.type == Road.ROAD_TYPE.RT_TAXIWAY)
                            {
                                if ((cr.thisroad.dir == Road.ROAD_DIR.RD_FORWARD) && cr.thisidx <= c.thisidx) _allow = false;
                                if ((cr.thisroad.dir == Road.ROAD_DIR.RD_BACKWARD) && cr.thisidx >= c.thisidx) _allow = false;
                            }
                            if (_allow)
                                if ((cr.cross == end_road) && (cr.cross != c.thisroad) && (cr != c))
                                    if (rt.alloweddir == 0 || (rt.alloweddir == 1 && cr.thisidx <= c.thisidx) || (rt.alloweddir == 2 && cr.thisidx >= c.thisidx))
                                    {
                                        StartTrack(rt, cr, 0);
                                    }
                        }
                        //от мест текущего пребывания строим все возможные маршруты
                        for (int n = crossCount, i = 0; i < n; i++)
                        {
                            bool _allow = true;
                            Road.Cross_t cr = r.crosses[i];
                            bool _allow_node = true;
                            if (cr.thisroad.type == Road.ROAD_TYPE.RT_TAXIWAY)
                            {
                                if ((cr.thisroad.dir == Road.ROAD_DIR.RD_FORWARD) && cr.thisidx <= c.thisidx) _allow_node = false;
                                if ((cr.thisroad.dir == Road.ROAD_DIR.RD_BACKWARD) && cr.thisidx >= c.thisidx) _allow_node = false;
                            }

                            // The target road must be a taxiway, or a runway named in via.
                            if (_allow_node)
                                if (cr.cross != end_road && cr.cross != c.thisroad && cr != c)
                                    if (rt.alloweddir == 0 || (rt.alloweddir == 1 && cr.thisidx <= c.thisidx) || (rt.alloweddir == 2 && cr.thisidx >= c.thisidx))
                                    {
                                        int _alloweddir = 0;
                                        if ((cr.cross.type != Road.ROAD_TYPE.RT_TAXIWAY)
                                            && (cr.cross.type != Road.ROAD_TYPE.RT_RUNWAY)
                                            )
                                        {
                                            _allow = false;
                                        }
                                        else
                                        {
                                            if (cr.cross.type == Road.ROAD_TYPE.RT_RUNWAY && isInVia(cr.cross) == false)
                                            {
                                                _allow = false;
                                            }
                                            else
                                            {
                                                // p1 is the direction of travel near the crossing,
                                                // taken from up to three points back along the way
                                                // travelled, or from contact to contact when both
                                                // indices match. p2 points from the contact toward
                                                // lower indices on the next road and p3 toward
                                                // higher ones. Being over 150 degrees from p2 allows
                                                // only higher indices (2), and from p3 only lower
                                                // ones (1). Both reject the turn.
                                                int allowidx = cr.thisidx;
                                                int goidx = c.thisidx;
                                                Vector3 p1 = Vector3.zero;
                                                Vector3 p2, p3;


                                                if (allowidx > goidx)
                                                {
                                                    int tmpidx = allowidx - 3;
                                                    if (tmpidx < 0) tmpidx = 0;
                                                    p1 = cr.thisroad.points[allowidx] - cr.thisroad.points[tmpidx];
                                                }
                                                else
                                                if (allowidx < goidx)
                                                {
                                                    int tmpidx = allowidx + 3;
                                                    if (tmpidx > cr.thisroad.points.Count - 1) tmpidx = cr.thisroad.points.Count - 1;
                                                    p1 = cr.thisroad.points[allowidx] - cr.thisroad.points[tmpidx];
                                                }
                                                else
                                                {
                                                    p1 = cr.contact - c.contact;
                                                }



                                                int crossidx = cr.crossidx;
                                                int crossidx2 = cr.crossidx;

                                                if (crossidx > 0)
                                                {
                                                    crossidx--;
                                                }
                                                p2 = cr.cross.points[crossidx] - cr.contact;
                                                if (crossidx2 < cr.cross.points.Count - 1)
                                                {
                                                    crossidx2++;
                                                }
                                                p3 = cr.cross.points[crossidx2] - cr.contact;


                                                Vector3 zeropos = Vector3.zero;
                                                float dirp1 = TM.CalcDir(zeropos, p1);
                                                float dirp2 = TM.CalcDir(zeropos, p2);
                                                float dirp3 = TM.CalcDir(zeropos, p3);

                                                if (Mathf.Abs(TM.DeltaAngle(dirp1, dirp2)) > 150)
                                                {
                                                    _alloweddir = 2; //next only
                                                }

                                                if (Mathf.Abs(TM.DeltaAngle(dirp1, dirp3)) >
                                                    150)
                                                {
                                                    if (_alloweddir != 0)
                                                    {
                                                        _allow = false;
                                                    }
                                                    else _alloweddir = 1; // prev only
                                                }
                                            }
                                        }
                                        if (_allow) StartTrack(rt, cr, _alloweddir);
                                    }
                        }

                        // The parent is discarded after expansion even if no child was added. That
                        // is how dead ends lower routecnt.
                        freeRoute(rt);
                    }
                }
            }
        }


        // Only the best route remains, so it becomes the path. For each hop, the points strictly
        // between current_idx and crossidx on the road being left are added, then the contact.
        // current_idx then moves to the entry segment on the new road.
        if (best != null && routecnt == 1)
        {
            ap._route.Clear();
            string s = "Route is: ";
            int current_idx = str_idx;
            for (int i = 0; i < best.crosses.Count; i++)
            {
                Road.Cross_t ct_prev = best.crosses[i];
                Road road = best.crosses[i].cross;
                
                s += road.name + ", ";

                if (current_idx > ct_prev.crossidx)
                {
                    for (int j = current_idx - 1; j > ct_prev.crossidx; j--)
                    {
                        ap._route.Add(road.points[j]);
                    }
                }
                else
                {
                    for (int j = current_idx + 1; j < ct_prev.crossidx; j++)
                    {
                        ap._route.Add(road.points[j]);
                    }
                }
                ap._route.Add(ct_prev.contact);
                current_idx = ct_prev.thisidx;
            }
            Road.Cross_t ct = best.crosses[best.crosses.Count - 1];
            Road end_r = ct.thisroad;

            // A terminal end appends every point of the end road except the last. A runway end
            // appends up to five points from end_idx, stopping before the last point.
            if (end_r.type == Road.ROAD_TYPE.RT_TERMINAL)
            {
                s += end_r.name + ", ";
                for (int j = end_r.points.Count - 1, i = 0; i < j; i++)
                {
                    ap._route.Add(end_r.points[i]);
                }
            }
            if (end_r.type == Road.ROAD_TYPE.RT_RUNWAY)
            {
                int endidx = end_idx + 5;
                if (endidx > end_r.points.Count - 1) endidx = end_r.points.Count - 1;
                for (int j = end_idx; j < endidx; j++)
                {
                    ap._route.Add(end_r.points[j]);
                }
            }

            finished = true;
            Debug.LogWarning(ap.name + " => " + s);
        }

        // No routes are left and none finished, so the airplane gets an empty route and
        // STATE_WAITING.
        if (routecnt == 0 && !finished)
        {
            finished = true;
            ap._route.Clear();
            ap.SetState(Airplane.STATES.STATE_WAITING);
            Debug.LogWarning(ap._name + " => ERROR: Road calculation error!!");
        }
    }

    /// <summary>
    /// Draws every live route's contact chain as gizmo lines, mapping x/y onto Unity x/z at height
    /// 10. Gizmos only draw inside a gizmo callback.
    /// </summary>
    public void RenderAll()
    {
        Gizmos.color = Color.white;
        for (int n = route.Count, i = 0; i < n; i++)
        {
            for (int m = route[i].crosses.Count - 1, j = 0; j < m; j++)
            {
                Vector3 c1 = route[i].crosses[j].contact;
                Vector3 c2 = route[i].crosses[j + 1].contact;
                c1.z = c1.y;
                c1.y = 10;
                c2.z = c2.y;
                c2.y = 10;
                Gizmos.DrawLine(c1, c2);
            }
        }
    }
}
