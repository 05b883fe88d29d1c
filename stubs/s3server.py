"""moto_server for the S3 tests, with request signatures checked the way S3 itself checks them.

moto rebuilds a request's signature with botocore, which leaves User-Agent out of the signed
headers and takes the query string as it arrived; the AWS SDK for .NET signs User-Agent and sends
'/' unencoded in query values. Both are put right here, then moto_server runs with the given
arguments (e.g. -H 127.0.0.1 -p 5055).
"""
import sys
from urllib.parse import quote, unquote

import botocore.auth as auth

auth.SIGNED_HEADERS_BLACKLIST.remove('user-agent')


def canonical_query(self, parts):
    pairs = []
    for pair in filter(None, parts.query.split('&')):
        key, _, value = pair.partition('=')
        pairs.append((quote(unquote(key), safe='-_.~'), quote(unquote(value), safe='-_.~')))
    return '&'.join(k + '=' + v for k, v in sorted(pairs))


auth.SigV4Auth._canonical_query_string_url = canonical_query

from moto.server import main  # noqa: E402

main(sys.argv[1:])
