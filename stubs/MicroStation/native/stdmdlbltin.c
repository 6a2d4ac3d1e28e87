/* Stand-in for MicroStation's native MDL built-in library (not MicroStation itself).
 * Element descriptors are the integer handles that the managed stand-in hands out
 * (Element.MdlElementDescrP). This library keeps the chains of those handles and the
 * shapes-with-holes made from them; the managed side reads them back through the
 * stdmdlbltin_* calls to build the element. */
#include <stdlib.h>

#define ERROR_STATUS 32768
#define CREATED_BASE 0x40000000 /* handles made here, above any handle of the managed side */

static int *nextOf; static int nextCap;                /* chain link of each handle */
static int *solidOf, *holesOf; static int made, madeCap;  /* created shapes with holes */

static int grow(int **a, int *cap, int need, int count)
{
    int n = *cap ? *cap : 64, i;
    int *p;
    while (n <= need) n *= 2;
    if (n == *cap) return 1;
    for (i = 0; i < count; i++) {
        p = realloc(a[i], n * sizeof(int));
        if (!p) return 0;
        for (int j = *cap; j < n; j++) p[j] = 0;
        a[i] = p;
    }
    *cap = n;
    return 1;
}

static int next(int h) { return h > 0 && h < nextCap ? nextOf[h] : 0; }

/* Starts a chain in *edPP when it is 0, else appends newElem to the chain's end. */
void mdlElmdscr_initOrAddToChain(int *edPP, int newElem)
{
    int h;
    if (!edPP || newElem <= 0) return;
    if (*edPP == 0) { *edPP = newElem; return; }
    for (h = *edPP; h != newElem && next(h); h = next(h)) {}
    if (h == newElem) return; /* already in the chain */
    if (!grow(&nextOf, &nextCap, h > newElem ? h : newElem, 1)) return;
    nextOf[h] = newElem;
    nextOf[newElem] = 0;
}

/* Joins the solid and its chain of holes into one new descriptor, returned in *outEdPP. */
int mdlElmdscr_createShapeWithHoles(int *outEdPP, int solidEdP, int holeEdP)
{
    int *arrays[2];
    if (!outEdPP) return ERROR_STATUS;
    *outEdPP = 0;
    if (solidEdP <= 0 || holeEdP <= 0 || solidEdP == holeEdP) return ERROR_STATUS;
    arrays[0] = solidOf; arrays[1] = holesOf;
    if (!grow(arrays, &madeCap, made, 2)) return ERROR_STATUS;
    solidOf = arrays[0]; holesOf = arrays[1];
    solidOf[made] = solidEdP;
    holesOf[made] = holeEdP;
    *outEdPP = CREATED_BASE + made++;
    return 0;
}

/* For the managed side: the solid and the first hole of a created descriptor (0 if it is
 * not one), and the next handle in a chain. */
int stdmdlbltin_solid(int edP) { return edP >= CREATED_BASE && edP - CREATED_BASE < made ? solidOf[edP - CREATED_BASE] : 0; }
int stdmdlbltin_holes(int edP) { return edP >= CREATED_BASE && edP - CREATED_BASE < made ? holesOf[edP - CREATED_BASE] : 0; }
int stdmdlbltin_next(int edP) { return next(edP); }
